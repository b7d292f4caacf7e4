/*
 * Holds the sizes, fonts, colors and per-button styles of a custom-drawn window frame, and derives
 * border and client-area padding from them. BorderWidth uses the configured border unless the
 * window is maximized. ClientAreaPadding adds the title height on top of that border.
 */
using System;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace Desktop
{
    /// <summary>
    /// This class maintains the visual style state for each factored aspect of our forms.
    /// It is responsible for computing padding.
    /// </summary>
    public sealed class FormStyle
    {
        /// <summary>
        /// Every button style is created up front, so callers can set their members without null
        /// checks.
        /// </summary>
        public FormStyle()
        {
            this.MenuButton = new FormButtonStyle();
            this.MinimizeButton = new FormButtonStyle();
            this.MaximizeButton = new FormButtonStyle();
            this.CloseButton = new FormButtonStyle();
            this.RestoreButton = new FormButtonStyle();
        }

        /// <summary>
        /// Outside code can only write this value. Reads go through BorderWidth, so the maximized
        /// case is always applied.
        /// </summary>
        public int RawBorderWidth { private get; set; }
        public int TitleHeight { get; set; }

        public int BorderWidth(
            object maximized,
            Win32.POINT maximizedPos)
        {
            // Convert.ToBoolean treats null as false and throws for values it can't convert. When
            // maximized, the border is the distance of maximizedPos.x from zero, so x = -8 gives
            // 8.
            if (!Convert.ToBoolean(maximized))
                return RawBorderWidth;
            return Math.Abs(maximizedPos.x);
        }

        /// <summary>
        /// Interior form padding, i.e. the client size.
        /// Nonclient areas include titlebar and border.
        /// </summary>
        public Padding ClientAreaPadding(
            object maximized, Win32.POINT maximizedPos)
        {
            int border = BorderWidth(maximized, maximizedPos);
            // For example, a border of 4 and a TitleHeight of 30 give left 4, top 34, right 4 and
            // bottom 4.
            return new Padding(border, border + TitleHeight, border, border);
        }

        /// <summary>
        /// Padding around the title text. Part of the titlebar nonclient area.
        /// </summary>
        public Padding TitlePadding;

        public System.Drawing.Font TitleFont;

        public System.Drawing.Color TitleColor;

        public int SizingBorderWidth;
        public int SizingCornerOffset;

        public FormButtonStyle MenuButton;
        public FormButtonStyle MinimizeButton;
        public FormButtonStyle MaximizeButton;
        public FormButtonStyle CloseButton;
        public FormButtonStyle RestoreButton;

    }
}
