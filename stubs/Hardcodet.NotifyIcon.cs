/*
 * Replaces the Hardcodet.NotifyIcon.Wpf library (namespace Hardcodet.Wpf.TaskbarNotification): a
 * PLAIN STAND-IN, not rebuilt. It is WPF, so it is compiled here but not run, and there is no real
 * tray icon behind it. TaskbarIcon keeps its icon, tooltip and left-click command (the context
 * menu and visibility come from FrameworkElement). A custom balloon is shown in a WPF Popup kept as
 * CustomBalloon, with the balloon as its Child, and closed by CloseBalloon, by Dispose or after the
 * given timeout. The balloon is marked with the icon that shows it, which GetParentTaskbarIcon
 * finds by walking up from any element inside it.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        private static readonly DependencyProperty ParentTaskbarIconProperty =
            DependencyProperty.RegisterAttached("ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon));

        private DispatcherTimer _balloonTimer;

        public Icon Icon { get; set; }
        public string ToolTipText { get; set; }
        public ICommand LeftClickCommand { get; set; }
        public Popup CustomBalloon { get; private set; }

        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            CloseBalloon();
            balloon.SetValue(ParentTaskbarIconProperty, this);
            CustomBalloon = new Popup
            {
                Child = balloon,
                PopupAnimation = animation,
                AllowsTransparency = true,
                Placement = PlacementMode.Mouse,
                StaysOpen = true
            };
            CustomBalloon.IsOpen = true;

            if (timeout.HasValue)
            {
                _balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                _balloonTimer.Tick += (sender, args) => CloseBalloon();
                _balloonTimer.Start();
            }
        }

        public void CloseBalloon()
        {
            if (_balloonTimer != null)
            {
                _balloonTimer.Stop();
                _balloonTimer = null;
            }
            if (CustomBalloon != null)
            {
                CustomBalloon.IsOpen = false;
                if (CustomBalloon.Child != null)
                {
                    CustomBalloon.Child.ClearValue(ParentTaskbarIconProperty);
                }
                CustomBalloon.Child = null;
                CustomBalloon = null;
            }
        }

        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            while (element != null)
            {
                if (element.GetValue(ParentTaskbarIconProperty) is TaskbarIcon icon)
                {
                    return icon;
                }
                element = LogicalTreeHelper.GetParent(element) ??
                          (element is Visual ? VisualTreeHelper.GetParent(element) : null);
            }
            return null;
        }

        public void Dispose()
        {
            CloseBalloon();
        }
    }
}
