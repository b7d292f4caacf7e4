/*
 * The program's own deliberate failures for the developer crash dialog: ending the process at once,
 * failing a check the way Check does, and writing through a null pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Desktop
{
    internal static class Crash
    {
        public static void Abort()
        {
            Environment.FailFast("Crash.Abort");
        }

        public static void CheckFail()
        {
            Check.True(false);
        }

        /// <summary>
        /// Writes to address zero, which the runtime reports as an access violation.
        /// </summary>
        public static void Segfault()
        {
            Marshal.WriteInt32(IntPtr.Zero, 0);
        }
    }
}
