/*
 * Holds the state of one custom title-bar button and paints it. A public DrawButton picks a colour
 * set from Appearance based on Enabled, State and window activity. It then passes that set to a
 * private overload, which fills the background and draws either the Text or an image. HitTestCode
 * and Menu default to "transparent" and "none" until a caller assigns them.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Desktop;

namespace Desktop
{
	public class CaptionButton
	{
		public CaptionButton()
		{
			HitTestCode = Win32.NcHitTestResult.HTTRANSPARENT;
			Enabled = true;
			Visible = true;
			Menu = CustomForm.Menus.None;
		}

		public CaptionButtonState State { get; set; }

		public Rectangle Bounds { get; set; }
		public FormButtonStyle Appearance { get; set; }
		public string Text { get; set; }
		public Win32.NcHitTestResult HitTestCode { get; set; }
		public bool Visible { get; set; }
		public bool Enabled { get; set; }
		public Action OnClick { get; set; }
		public CustomForm.Menus Menu { get; set; }

		/// <summary>
		/// Draws nothing when not visible; paintBackground first fills the whole Bounds with the
		/// title-bar colour.
		/// </summary>
		public void DrawButton(IntPtr handle, Graphics g, FormStyle style, bool paintBackground,
			bool active)
		{
			if (!Visible) return;

			if (paintBackground)
			{
				using (var brush = new SolidBrush(CustomForm.ColorTitleBar))
					g.FillRectangle(brush, Bounds);
			}

			if (Enabled)
			{
				switch (State)
				{
					// An enabled button at rest in an inactive window reuses the disabled colours.
					case CaptionButtonState.Normal:
						DrawButton(g, style, Bounds, Appearance,
							active ? Appearance.NormalState : Appearance.DisabledState);
						break;
					case CaptionButtonState.Over:
						DrawButton(g, style, Bounds, Appearance, Appearance.HoverState);
						break;
					// Expanded is drawn the same as Pressed.
					case CaptionButtonState.Pressed:
					case CaptionButtonState.Expanded:
						DrawButton(g, style, Bounds, Appearance, Appearance.ActiveState);
						break;
				}
			}
			else
			{
				DrawButton(g, style, Bounds, Appearance, Appearance.DisabledState);
			}
		}

		private void DrawButton(Graphics g, FormStyle formStyle, Rectangle bounds,
			FormButtonStyle style, State state)
		{
			// The state background is filled even for an empty rectangle; the zero-size return
			// below comes before the image choice, which divides by bounds.Height.
			using (var brush = new SolidBrush(state.Background))
				g.FillRectangle(brush, bounds);

			if (bounds.Width == 0 || bounds.Height == 0) return;

			// A non-empty Text always wins, so image properties are ignored for text buttons.
			if (!string.IsNullOrEmpty(Text))
			{
				DrawTextButton(g, formStyle, bounds);
			}
			else
			{
				DrawImageButton(g, bounds, style, state);
			}
		}

		private void DrawTextButton(Graphics g, FormStyle formStyle, Rectangle bounds)
		{
			var padding = formStyle.TitlePadding;
			// The text area is Bounds inset by the style's TitlePadding on each side.
			var rect = new Rectangle(bounds.Left + padding.Left, bounds.Top + padding.Top,
				bounds.Width - padding.Horizontal, bounds.Height - padding.Vertical);
			var font = formStyle.TitleFont;

			using (var sf = NewStringFormat())
			{
				using (var brush = new SolidBrush(CustomForm.ColorTitleText))
				{
					g.DrawString(Text, font, brush, rect, sf);
				}
			}
		}

		/// <summary>
		/// Single line, vertically centred, cut with an ellipsis when too wide; callers own and
		/// must dispose the result.
		/// </summary>
		internal static StringFormat NewStringFormat()
		{
			var result = new StringFormat();
			result.Trimming = StringTrimming.EllipsisCharacter;
			result.FormatFlags = StringFormatFlags.NoWrap;
			result.LineAlignment = StringAlignment.Center;
			return result;
		}

		private static void DrawImageButton(Graphics g, Rectangle bounds, FormButtonStyle style,
			State state)
		{
			// Per-state images override the style's images when set.
			var image1X = state.Image1X ?? style.Image1X;
			var image2X = state.Image2X ?? style.Image2X;

			// Image2X is used when Image1X would fill under 38% of the button height; e.g. a 12 px
			// image in a 40 px button gives 0.3, so Image2X.
			var image = (image1X.Height / (float)bounds.Height) < 0.38 ? image2X : image1X;

			using (var imageAttributes = new ImageAttributes())
			{
				var matrix = new ColorMatrix();
				// Matrix33 scales the alpha channel, so state.Alpha fades the whole image.
				matrix.Matrix33 = state.Alpha;
				imageAttributes.SetColorMatrix(matrix, ColorMatrixFlag.Default,
					ColorAdjustType.Bitmap);
				// Centres the image at its natural size with integer division; images larger than
				// the button extend past Bounds.
				var x = bounds.Left + (bounds.Width - image.Width) / 2;
				var y = bounds.Top + (bounds.Height - image.Height) / 2;
				g.DrawImage(image, new Rectangle(x, y, image.Width, image.Height), 0, 0,
					image.Width, image.Height, GraphicsUnit.Pixel, imageAttributes);
			}
		}

		public override string ToString()
		{
			return "" + HitTestCode;
		}
	}
}
