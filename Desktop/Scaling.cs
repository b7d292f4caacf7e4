/*
 * Converts sizes between logical units at 96 DPI and pixels, using a Graphics created and disposed
 * on each call. The control must be able to create one. Results are truncated toward zero.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Desktop
{
	internal class Scaling
	{
		public static bool IsOffscreen(Control control)
		{
			// Uses the working area of the screen holding the top-left corner; the window counts
			// as off-screen if its right or bottom edge passes that area, or its corner lies more
			// than 50 px left of or above the origin.
			var workingArea = Screen.GetWorkingArea(control.Location);
			return ((control.Location.Y + control.Size.Height > workingArea.Bottom)
				|| (control.Location.X + control.Size.Width > workingArea.Right)
				|| (control.Location.X < -50) || (control.Location.Y < -50));
		}

		public static int Dp2Px(float dp, Graphics g)
		{
			// Example: at 144 DPI, 10 dp gives 144 / 96 × 10 = 15 px; this overload scales by DpiX
			// only, so the Size, Point and Padding overloads do too.
			return (int)(g.DpiX / 96 * dp);
		}

		public static Size Dp2Px(Size input, Control control)
		{
			var result = new Size();
			using (var g = control.CreateGraphics())
			{
				result.Width = Dp2Px(input.Width, g);
				result.Height = Dp2Px(input.Height, g);
			}
			return result;
		}

		public static Point Dp2Px(Point input, Control control)
		{
			var result = new Point();
			using (var g = control.CreateGraphics())
			{
				result.X = Dp2Px(input.X, g);
				result.Y = Dp2Px(input.Y, g);
			}
			return result;
		}

		public static Padding Dp2Px(Padding input, Control control)
		{
			var result = new Padding();
			using (var g = control.CreateGraphics())
			{
				result.Left = Dp2Px(input.Left, g);
				result.Right = Dp2Px(input.Right, g);
				result.Top = Dp2Px(input.Top, g);
				result.Bottom = Dp2Px(input.Bottom, g);
			}
			return result;
		}

		public static Size Px2Dp(Size input, Control control)
		{
			var result = new Size();
			using (var g = control.CreateGraphics())
			{
				// Unlike Dp2Px, each axis uses its own DPI; 150 px at 144 DPI gives 100 dp.
				result.Width = (int)(96.0f / g.DpiX * input.Width);
				result.Height = (int)(96.0f / g.DpiY * input.Height);
			}
			return result;
		}

		public static Point Px2Dp(Point input, Control control)
		{
			var result = new Point();
			using (var g = control.CreateGraphics())
			{
				result.X = (int)(96.0f / g.DpiX * input.X);
				result.Y = (int)(96.0f / g.DpiY * input.Y);
			}
			return result;
		}

		public static Point Cef2Px(Point input, Control control)
		{
			var result = new Point();
			using (var g = control.CreateGraphics())
			{
				// Rounds the scale down to a multiple of 0.5: 120 DPI gives floor(2.5) × 0.5 =
				// 1.0, and 144 DPI gives 1.5.
				result.X = (int)(System.Math.Floor(g.DpiX / 48.0) * 0.5 * input.X);
				result.Y = (int)(System.Math.Floor(g.DpiY / 48.0) * 0.5 * input.Y);
			}
			return result;
		}
	}
}
