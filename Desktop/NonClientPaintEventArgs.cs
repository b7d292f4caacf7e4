/*
 * Paint data for the non-client area: the Graphics, the area bounds, a clip region and whether the
 * window is active, all fixed once constructed.
 */
using System;
using System.Drawing;

namespace Desktop
{
	public class NonClientPaintEventArgs : EventArgs
	{
		public NonClientPaintEventArgs(Graphics g, Rectangle bounds, Region clipRegion, bool active)
		{
			Graphics = g;
			Bounds = bounds;
			ClipRegion = clipRegion;
			Active = active;
		}

		public Rectangle Bounds { get; private set; }
		public Region ClipRegion { get; private set; }
		public Graphics Graphics { get; private set; }
		public bool Active { get; private set; }
	}
}
