/*
 * Holds a title-bar caption button's size, images and per-state appearance; the constructor gives
 * all four states default values, which callers can replace afterwards.
 */
using System.Drawing;

namespace Desktop
{
    public class FormButtonStyle
    {
        public Size Size;
        public Bitmap Image1X;
        public Bitmap Image2X;
        
        public State NormalState;
        public State HoverState;
        public State ActiveState;
        public State DisabledState;

        public FormButtonStyle()
        {
            NormalState = new State { Alpha = 0.6f, Background = CustomForm.ColorTitleBar };
            HoverState = new State { Alpha = 0.6f, Background = CustomForm.ColorTitleBarHover };
            ActiveState = new State { Alpha = 0.6f, Background = CustomForm.ColorTitleBarActive };
            // Disabled uses the same background as the normal state and differs only by its lower
            // alpha, 0.38 instead of 0.6.
            DisabledState = new State { Alpha = 0.38f, Background = CustomForm.ColorTitleBar };
        }
    }

    public sealed class State
    {
        public float Alpha = 1.0f;
        public Color Background;
        public Bitmap Image1X;
        public Bitmap Image2X;
    }
}
