/*
 * Mouse event data for the window's non-client area, carrying the hit-test code plus a Handled
 * flag that handlers can set.
 */
using System.Windows.Forms;

namespace Desktop
{
	public class NonClientMouseEventArgs : MouseEventArgs
	{
		public NonClientMouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta,
			int hitTest)
			: base(button, clicks, x, y, delta)
		{
			HitTest = hitTest;
		}

		public int HitTest { get; set; }
		public bool Handled { get; set; }
	}
}
