/*
 * Maps a string ID to an integer object type. "navigation:" IDs get a fixed code. Otherwise one
 * character after a 4-character prefix, or after "temp:", selects the type: A–Z give 0–25, a–z
 * give 26–51 and 0–9 give 52–61.
 */
using System;

namespace Desktop
{
	public class Ids
	{
		public const int THREAD = 0;
		public const int NAVIGATION_OBJECT = 78;

		public static int GetType(string id)
		{
			// Shorter IDs return -1 instead of indexing past the end.
			if (id.Length < 6) // 6 = temp:ABW
				return -1;

			if (id.StartsWith("navigation:"))
				return NAVIGATION_OBJECT;

			// Example: "thr:A…" reads 'A' at offset 4 and returns 0, matching THREAD; "temp:"
			// shifts the read to offset 5.
			var offset = id.StartsWith("temp:") ? 5 : 4;
			var c = id[offset];
			if ('A' <= c && c <= 'Z')
				return c - 'A';
			else if ('a' <= c && c <= 'z')
				return c - 'a' + 26;
			else if ('0' <= c && c <= '9')
				return c - '0' + 52;
			else
				throw new Exception("Unknown type for ID: " + id);
		}
	}
}
