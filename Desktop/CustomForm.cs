/*
 * Replaces the standard Windows frame of a form with a self-drawn one: a colored border, a filled
 * title bar, text menu buttons on the left and minimize, maximize/restore and close buttons on the
 * right. WndProc routes the non-client messages to handlers that shrink the client area by the
 * style's padding, answer hit tests from button bounds and border zones, and paint the frame into
 * the window DC. The same handlers track hover, press and capture state for each caption button.
 * Button layout is recomputed on every frame calculation, so InvalidateWindow is what makes
 * visibility or size changes take effect. When the CompatibilityMode setting is on, the standard
 * frame is kept and RefreshSystemMenu mirrors the menu buttons as submenus of the system menu
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Desktop.Properties;
using static Desktop.Win32;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using Region = System.Drawing.Region;

namespace Desktop
{
    /// <summary>
    /// Hover, press and expansion state lives on the CaptionButton objects; this class changes
    /// State and calls DrawButton to repaint just that button rather than the whole frame.
    /// </summary>
    public abstract class CustomForm : Form
    {
        /// <summary>
        /// Marker compared by reference against MenuItem.Tag in RefreshSystemMenu; items tagged
        /// with it still appear in the button's drop-down but are left out of the
        /// compatibility-mode system menu.
        /// </summary>
        public static readonly object DisableSystemMenuTag = new object();
        /// <summary>
        /// Border colors for the active and inactive window, picked on each paint from the Active
        /// flag of the paint arguments.
        /// </summary>
        public static readonly Color ColorBorder = ColorTranslator.FromHtml("#FF2384D1");
        public static readonly Color ColorBorderInactive = ColorTranslator.FromHtml("#FFAAAAAA");
        public static readonly Color ColorTitleBar = ColorTranslator.FromHtml("#FFFFFFFF");
        public static readonly Color ColorTitleBarHover = ColorTranslator.FromHtml("#FFE5E5E5");
        public static readonly Color ColorTitleBarActive = ColorTranslator.FromHtml("#FFCACACB");
        public static readonly Color ColorTitleText = ColorTranslator.FromHtml("#B8000000");
        /// <summary>
        /// Close button backgrounds for hover and press, fed into the CloseButton style in
        /// CreateFormStyle together with the inverted close images.
        /// </summary>
        public static readonly Color ColorCloseHover = ColorTranslator.FromHtml("#FFE81123");
        public static readonly Color ColorCloseActive = ColorTranslator.FromHtml("#FFF1707A");

        private const bool MessageLogging = false;

        /// <summary>
        /// _leftCaptionButtons holds the menu buttons in left-to-right order, _rightCaptionButtons
        /// the window buttons in left-to-right order (laid out from the right edge in reverse), and
        /// _captionButtons all nine in creation order for hit testing, painting and state resets.
        /// </summary>
        private readonly List<CaptionButton> _leftCaptionButtons = new List<CaptionButton>();
        private readonly List<CaptionButton> _rightCaptionButtons = new List<CaptionButton>();
        private readonly List<CaptionButton> _captionButtons = new List<CaptionButton>();
        /// <summary>
        /// Read once from settings in the constructor and readonly, so a form instance never
        /// switches mode.
        /// </summary>
        private readonly bool _compatibilityMode;
        /// <summary>
        /// _compatibilityModePositions records the system menu positions of items this form
        /// appended, so the next RefreshSystemMenu can remove exactly those;
        /// _compatibilityModeActions maps command ids from 100 upward to the click actions of the
        /// mirrored items.
        /// </summary>
        private readonly List<uint> _compatibilityModePositions;
        private readonly Dictionary<int, Action> _compatibilityModeActions;
        private readonly FormStyle _formStyle;
        
        private readonly CaptionButton _fileButton;
        private readonly CaptionButton _editButton;
        private readonly CaptionButton _viewButton;
        private readonly CaptionButton _windowButton;
        private readonly CaptionButton _helpButton;
        private readonly CaptionButton _debugButton;
        private readonly CaptionButton _minimizeButton;
        private readonly CaptionButton _maximizeButton;
        private readonly CaptionButton _closeButton;

        /// <summary>
        /// The window button pressed while the mouse is captured; set in OnNonClientMouseDown and
        /// cleared on release or on any capture change.
        /// </summary>
        private CaptionButton _capturedButton;
        /// <summary>
        /// Button whose drop-down last collapsed and when, so the mouse-down that closed the menu
        /// does not reopen it.
        /// </summary>
        private Tuple<CaptionButton, DateTime> _collapsedButton;
        /// <summary>
        /// Maximized position reported by WM_GETMINMAXINFO; together with _maximized it feeds the
        /// padding, border width and window region used while maximized.
        /// </summary>
        private POINT _maximizedPos;

        // Tri-state used for optimization.
        private object _maximized;
 
        protected CustomForm()
        {
            _compatibilityMode = Settings.Default.CompatibilityMode;
            _compatibilityModePositions = new List<uint>();
            _compatibilityModeActions = new Dictionary<int, Action>();
            // CreateFormStyle calls CreateGraphics, which forces the window handle to be created,
            // so the messages of that creation, such as WM_CREATE and the first WM_NCCALCSIZE, run
            // while _formStyle is still null; the null checks in the handlers cover that, and
            // InvalidateWindow at the end recalculates the frame once the style exists.
            _formStyle = CreateFormStyle();

            {
                // Menu buttons start hidden and report HTBORDER, so Windows neither drags nor
                // resizes from them, and a press arrives as WM_NCLBUTTONDOWN with that code for
                // OnNonClientMouseDown to match against the bounds; EnableMenuButtons shows them
                // later.
                _fileButton = new CaptionButton
                {
                    Visible = false,
                    Text = Localization._("File"),
                    HitTestCode = NcHitTestResult.HTBORDER,
                    Menu = Menus.File,
                    OnClick = () => ShowMenu(_fileButton)
                };
                _leftCaptionButtons.Add(_fileButton);
                _captionButtons.Add(_fileButton);
            }
            {
                _editButton = new CaptionButton
                {
                    Visible = false,
                    Text = Localization._("Edit"),
                    HitTestCode = NcHitTestResult.HTBORDER,
                    Menu = Menus.Edit,
                    OnClick = () => ShowMenu(_editButton)
                };
                _leftCaptionButtons.Add(_editButton);
                _captionButtons.Add(_editButton);
            }
            {
                _viewButton = new CaptionButton
                {
                    Visible = false,
                    Text = Localization._("View"),
                    HitTestCode = NcHitTestResult.HTBORDER,
                    Menu = Menus.View,
                    OnClick = () => ShowMenu(_viewButton)
                };
                _leftCaptionButtons.Add(_viewButton);
                _captionButtons.Add(_viewButton);
            }
            {
                _windowButton = new CaptionButton
                {
                    Visible = false,
                    Text = Localization._("Window [menu bar item]"),
                    HitTestCode = NcHitTestResult.HTBORDER,
                    Menu = Menus.Window,
                    OnClick = () => ShowMenu(_windowButton)
                };
                _leftCaptionButtons.Add(_windowButton);
                _captionButtons.Add(_windowButton);
            }
            {
                _helpButton = new CaptionButton
                {
                    Visible = false,
                    Text = Localization._("Help"),
                    HitTestCode = NcHitTestResult.HTBORDER,
                    Menu = Menus.Help,
                    OnClick = () => ShowMenu(_helpButton)
                };
                _leftCaptionButtons.Add(_helpButton);
                _captionButtons.Add(_helpButton);
            }
            {
                // Only the Debug button's starting visibility depends on the account;
                // EnableMenuButtons skips it and UpdateWindowButtons can show it later.
                _debugButton = new CaptionButton
                {
                    Visible = !Accounts.IsEndUser(),
                    Text = "Debug",
                    HitTestCode = NcHitTestResult.HTBORDER,
                    Menu = Menus.Debug,
                    OnClick = () => ShowMenu(_debugButton)
                };
                _leftCaptionButtons.Add(_debugButton);
                _captionButtons.Add(_debugButton);
            }
            {
                // Window buttons post WM_SYSCOMMAND, so the usual system handling of minimize,
                // maximize and close runs, for close including the form's closing events.
                _minimizeButton = new CaptionButton
                {
                    Enabled = MinimizeBox,
                    HitTestCode = NcHitTestResult.HTMINBUTTON,
                    OnClick = () => User32.PostMessage(Handle, User32.WM_SYSCOMMAND, (IntPtr)User32.SC_MINIMIZE, IntPtr.Zero)
                };
                _rightCaptionButtons.Add(_minimizeButton);
                _captionButtons.Add(_minimizeButton);
            }
            {
                _maximizeButton = new CaptionButton
                {
                    Enabled = MaximizeBox,
                    HitTestCode = NcHitTestResult.HTMAXBUTTON,
                    OnClick = () =>
                    {
                        // The command is chosen at click time: a maximized window gets SC_RESTORE,
                        // any other state SC_MAXIMIZE.
                        int command = WindowState == FormWindowState.Maximized ? User32.SC_RESTORE : User32.SC_MAXIMIZE;
                        User32.PostMessage(Handle, User32.WM_SYSCOMMAND, (IntPtr)command, IntPtr.Zero);
                    }
                };
                _rightCaptionButtons.Add(_maximizeButton);
                _captionButtons.Add(_maximizeButton);
            }
            {
                _closeButton = new CaptionButton
                {
                    HitTestCode = NcHitTestResult.HTCLOSE,
                    OnClick = () => User32.PostMessage(Handle, User32.WM_SYSCOMMAND, (IntPtr)User32.SC_CLOSE, IntPtr.Zero)
                };
                _rightCaptionButtons.Add(_closeButton);
                _captionButtons.Add(_closeButton);
            }

            // Minimize and maximize are shown or hidden together: both are visible if either box
            // is enabled, so a form with only MaximizeBox still shows a disabled minimize button
            // beside it.
            _minimizeButton.Visible = _maximizeButton.Visible = _maximizeButton.Enabled | _minimizeButton.Enabled;

            // Appearance has to be assigned before any layout, because UpdateCaptionButtonBounds
            // reads each button's Appearance.Size; the frame recalculation and system menu build
            // follow.
            UpdateButtonAppearance();
            InvalidateWindow();
            RefreshSystemMenu();
        }

        /// <summary>
        /// Rebuilds this form's entries in the system menu from the visible left caption buttons;
        /// callers run it after menu visibility or contents change. Outside compatibility mode it
        /// does nothing.
        /// </summary>
        protected void RefreshSystemMenu()
        {
            if (!_compatibilityMode)
                return;

            var systemMenu = User32.GetSystemMenu(Handle, false);
            // Earlier entries are removed from the highest recorded position down, since removing
            // a lower one first would shift the later positions. Example: recorded positions 7, 8,
            // 9 are removed as 9, 8, 7. Deleting also destroys the popup menus they hold.
            foreach (uint position in _compatibilityModePositions.Reverse<uint>())
                User32.DeleteMenu(systemMenu, position, User32.MF_BYPOSITION);
            _compatibilityModePositions.Clear();
            _compatibilityModeActions.Clear();
            // Command ids start at 100 and keep counting across all submenus, so File with three
            // items takes 100 to 102 and Edit's first item 103; separators take no id. System
            // command values such as SC_CLOSE sit far above these ids, and
            // OnCompatibilitySystemCommand looks the WM_SYSCOMMAND wParam up in the action map.
            int id = 100;
            bool firstSeparator = true;
            foreach (var captionButton in _leftCaptionButtons)
            {
                if (captionButton.Visible)
                {
                    // A single separator goes before the first visible menu, and only when at
                    // least one menu is visible.
                    if (firstSeparator)
                    {
                        // The item count taken before appending equals the position the new item
                        // receives.
                        _compatibilityModePositions.Add((uint)User32.GetMenuItemCount(systemMenu));
                        User32.AppendMenu(systemMenu, User32.MF_SEPARATOR, 0, string.Empty);

                        firstSeparator = false;
                    }

                    var hMenu = User32.CreatePopupMenu();
                    _compatibilityModePositions.Add((uint)User32.GetMenuItemCount(systemMenu));
                    // With MF_POPUP the id argument carries the submenu handle, which attaches the
                    // popup under the button's text.
                    User32.AppendMenu(systemMenu, User32.MF_POPUP, hMenu.ToInt32(), captionButton.Text);
                    // Items come from a fresh CreateMenu result and only its top level is copied;
                    // text, Checked and Enabled are captured now and stay as they are until the
                    // next refresh.
                    foreach (MenuItem menuItem in CreateMenu(captionButton.Menu).MenuItems)
                    {
                        if (menuItem.Tag == DisableSystemMenuTag)
                            continue;

                        if (menuItem.Text == "-")
                            User32.AppendMenu(hMenu, User32.MF_SEPARATOR, 0, string.Empty);
                        else
                        {
                            _compatibilityModeActions[id] = menuItem.PerformClick;

                            int flags = User32.MF_STRING;
                            if (menuItem.Checked)
                                flags |= User32.MF_CHECKED;
                            if (!menuItem.Enabled)
                                flags |= User32.MF_GRAYED;

                            User32.AppendMenu(hMenu, flags, id, menuItem.Text);
                            id++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows every menu button except Debug, recalculates and repaints the frame so the new
        /// buttons get bounds, and mirrors them into the system menu in compatibility mode.
        /// </summary>
        protected void EnableMenuButtons()
        {
            foreach (var button in _leftCaptionButtons.Where(b => b != _debugButton))
                button.Visible = true;
            InvalidateWindow();
            RefreshSystemMenu();
        }

        /// <summary>
        /// Checks whether the parent was changed to an admin/dev and shows the debug button. The debug button will never be hidden once shown.
        /// </summary>
        public void UpdateWindowButtons()
        {
            // InvalidateWindow makes the next frame calculation lay the Debug button out after the
            // other menu buttons.
            if (!Accounts.IsEndUser() && !_debugButton.Visible)
            {
                _debugButton.Visible = true;
                InvalidateWindow();
            }
        }

        /// <summary>
        /// Opens a button's menu under the title bar. The menu becomes the form's ContextMenu, and
        /// its Tag carries the button so ContextMenu_Collapse can return that button to Normal.
        /// </summary>
        private void ShowMenu(CaptionButton button)
        {
            ContextMenu = CreateMenu(button.Menu);
            ContextMenu.Tag = button;
            // Removing before adding keeps a single Collapse handler even if CreateMenu hands back
            // a menu it has returned before.
            ContextMenu.Collapse -= ContextMenu_Collapse;
            ContextMenu.Collapse += ContextMenu_Collapse;

            // Button bounds are in window coordinates while ContextMenu.Show takes client
            // coordinates, so the left client padding is subtracted. Example: a button at window x
            // 40 with a 3 px left padding opens at client x 37, and y 0 is the top of the client
            // area, just below the title bar.
            int x = button.Bounds.Left - _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Left; // Take maximized border into account.
            // We can't add 'button.Height' to the 'y' component because that would break the 'Collapse' event.
            ContextMenu.Show(this, new Point(x, 0));
        }

        /// <summary>
        /// Runs whenever a drop-down closes: it stores the button and time for OnNonClientMouseDown
        /// and redraws the button as Normal, ending the Expanded state set when it opened.
        /// </summary>
        private void ContextMenu_Collapse(object sender, EventArgs e)
        {
            var menu = (ContextMenu)sender;
            var button = (CaptionButton)menu.Tag;

            _collapsedButton = Tuple.Create(button, DateTime.Now);
            button.State = CaptionButtonState.Normal;
            DrawButton(button);
        }

        /// <summary>
        /// Builds the menu for one caption button; called anew for every drop-down opening and for
        /// every system menu rebuild.
        /// </summary>
        protected abstract ContextMenu CreateMenu(Menus menu);

        /// <summary>
        /// The Graphics serves only the DPI conversions and is disposed once the style is built.
        /// </summary>
        private FormStyle CreateFormStyle()
        {
            using (var graphics = CreateGraphics())
                return CreateFormStyle(graphics);
        }

        private FormStyle CreateFormStyle(Graphics graphics)
        {
            // Sizes are given in device-independent units and converted for the current DPI:
            // border 3, title 25, sizing border 3, corner zone 16. Window buttons are 4/3 as wide
            // as the title is high, so a 25 px title gives 33 px buttons (100/3 truncated) and a
            // 50 px title gives 66 px.
            int borderWidth = Scaling.Dp2Px(3, graphics);
            int titleHeight = Scaling.Dp2Px(25, graphics);
            var buttonSize = new Size(titleHeight * 4 / 3, titleHeight);
            return new FormStyle
            {
                RawBorderWidth = borderWidth,
                TitleHeight = titleHeight,
                SizingBorderWidth = Scaling.Dp2Px(3, graphics),
                SizingCornerOffset = Scaling.Dp2Px(16, graphics),
                MenuButton =
                {
                    Size = buttonSize
                },
                CloseButton =
                {
                    Size = buttonSize,
                    Image1X = Resources.close,
                    Image2X = Resources.close_2x,
                    HoverState =
                    {
                        Background = ColorCloseHover,
                        Alpha = 1.0f,
                        Image1X = Resources.close_inverse,
                        Image2X = Resources.close_inverse_2x
                    },
                    ActiveState =
                    {
                        Background = ColorCloseActive,
                        Alpha = 1.0f,
                        Image1X = Resources.close_inverse,
                        Image2X = Resources.close_inverse_2x
                    }
                },
                MaximizeButton =
                {
                    Size = buttonSize,
                    Image1X = Resources.maximize,
                    Image2X = Resources.maximize_2x
                },
                MinimizeButton =
                {
                    Size = buttonSize,
                    Image1X = Resources.minimize,
                    Image2X = Resources.minimize_2x
                },
                RestoreButton =
                {
                    Size = buttonSize,
                    Image1X = Resources.restore,
                    Image2X = Resources.restore_2x
                },
                TitleColor = ColorTitleText,
                TitleFont = new Font("Segoe UI", 11),
                TitlePadding = Scaling.Dp2Px(new Padding(6, 0, 6, 0), this)
            };
        }

        /// <summary>
        /// In compatibility mode the window keeps the system frame, so the theme call is skipped
        /// and only the base handler runs.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            if (_compatibilityMode)
            {
                base.OnHandleCreated(e);
                return;
            }

            UxTheme.SetWindowTheme(Handle, "", "");

            base.OnHandleCreated(e);
        }

        protected override void WndProc(ref Message m)
        {
            var msg = (User32.WindowMessage)m.Msg;

            // Disable SC_KEYMENU (Disables Backspace/Alt) behaviour
            if (msg == User32.WindowMessage.WM_SYSCOMMAND && m.WParam == (IntPtr)User32.SC_KEYMENU && m.LParam == IntPtr.Zero)
            {
                // Only the lParam-zero form of SC_KEYMENU is swallowed, the one sent when Alt or
                // F10 is pressed alone; Alt with a character carries that character in lParam and
                // passes on.
                m.Result = IntPtr.Zero;
                return;
            }

            if (_compatibilityMode)
            {
                // System commands are offered to the mirrored menu items first and then always
                // passed on, so move, size and close keep working; ids not in the map are ignored.
                if (msg == User32.WindowMessage.WM_SYSCOMMAND)
                    OnCompatibilitySystemCommand(m.WParam.ToInt32());

                base.WndProc(ref m);
                return;
            }

            // Each handled message returns without the base call; handlers that need default
            // processing call base.WndProc or DefWndProc themselves.
            switch (msg)
            {
                case User32.WindowMessage.WM_CREATE:
                    WmCreate(ref m);
                    return;
                case User32.WindowMessage.WM_NCCALCSIZE:
                    WmNcCalcSize(ref m);
                    return;
                case User32.WindowMessage.WM_NCHITTEST:
                    WmNcHitTest(ref m);
                    return;
                case User32.WindowMessage.WM_NCPAINT:
                    WmNcPaint(ref m);
                    return;
                case User32.WindowMessage.WM_NCACTIVATE:
                    WmNcActivate(ref m);
                    return;
                case User32.WindowMessage.WM_SETTEXT:
                    WmSetText(ref m);
                    return;
                case User32.WindowMessage.WM_NCMOUSEMOVE:
                    WmNcMouseMove(ref m);
                    return;
                case User32.WindowMessage.WM_NCLBUTTONDOWN:
                    WmNclButtonDown(ref m);
                    return;
                case User32.WindowMessage.WM_WINDOWPOSCHANGING:
                    WmWindowPosChanging(ref m);
                    return;
                case User32.WindowMessage.WM_WINDOWPOSCHANGED:
                    WmWindowPosChanged(ref m);
                    return;
                case User32.WindowMessage.WM_GETMINMAXINFO:
                    WmGetMinMaxInfo(ref m);
                    return;
                case User32.WindowMessage.WM_ERASEBKGND:
                    WmEraseBkgnd(ref m);
                    return;
                case User32.WindowMessage.WM_NCMOUSELEAVE:
                    WmNcMouseLeave(ref m);
                    return;
                case User32.WindowMessage.WM_CAPTURECHANGED:
                    WmCaptureChanged(ref m);
                    return;
                case User32.WindowMessage.WM_MOUSEMOVE:
                    WmMouseMove(ref m);
                    return;
                case User32.WindowMessage.WM_LBUTTONUP:
                    WmLButtonUp(ref m);
                    return;
            }

            base.WndProc(ref m);
        }

        private void OnCompatibilitySystemCommand(int id)
        {
            Action action;
            if (_compatibilityModeActions.TryGetValue(id, out action))
                action();
        }

        /// <summary>
        /// Any capture change, including the one from ReleaseCapture in WmLButtonUp, drops the
        /// pressed button so later mouse moves and releases go to the base handler.
        /// </summary>
        private void WmCaptureChanged(ref Message m)
        {
            _capturedButton = null;
            base.WndProc(ref m);
        }

        /// <summary>
        /// While a window button holds capture, mouse moves arrive as client messages with client
        /// coordinates; they are turned into screen and then window coordinates to test against the
        /// button. Leaving the bounds draws it Normal and re-entering draws it Pressed again, so a
        /// press can be abandoned by dragging off.
        /// </summary>
        private void WmMouseMove(ref Message m)
        {
            var button = _capturedButton;
            if (button == null || button.State == CaptionButtonState.Expanded)
            {
                base.WndProc(ref m);
                return;
            }

            var point = PointToWindow(PointToScreen(new Point(m.LParam.ToInt32())));
            if (button.Bounds.Contains(point))
            {
                if (button.State == CaptionButtonState.Normal)
                {
                    button.State = CaptionButtonState.Pressed;
                    DrawButton(button);
                }
            }
            else if (button.State == CaptionButtonState.Pressed)
            {
                button.State = CaptionButtonState.Normal;
                DrawButton(button);
            }
        }

        /// <summary>
        /// Completes a press: the click fires only if the release lands inside the bounds, the
        /// button returns to Normal, and the capture taken in OnNonClientMouseDown is released.
        /// Example: press close, drag off, release outside, and the window stays open.
        /// </summary>
        private void WmLButtonUp(ref Message m)
        {
            var button = _capturedButton;
            if (button == null || button.State == CaptionButtonState.Expanded)
            {
                base.WndProc(ref m);
                return;
            }

            var point = PointToWindow(PointToScreen(new Point(m.LParam.ToInt32())));
            if (button.Bounds.Contains(point))
                button.OnClick();
            if (button.State == CaptionButtonState.Pressed)
            {
                button.State = CaptionButtonState.Normal;
                DrawButton(button);
            }

            // Cleared before ReleaseCapture, whose WM_CAPTURECHANGED clears it again in
            // WmCaptureChanged.
            _capturedButton = null;
            User32.ReleaseCapture();
        }

        /// <summary>
        /// Reissues the current window rectangle with SWP_FRAMECHANGED so Windows sends
        /// WM_NCCALCSIZE again and the frame computed by WmNcCalcSize applies from the start.
        /// </summary>
        private void WmCreate(ref Message m)
        {
            RECT windowRect;
            User32.GetWindowRect(Handle, out windowRect);

            User32.SetWindowPos(Handle, IntPtr.Zero,
                windowRect.left, windowRect.top,
                windowRect.Width, windowRect.Height,
                User32.SWP_FRAMECHANGED);

            m.Result = IntPtr.Zero;

            base.WndProc(ref m);
        }

        /// <summary>
        /// Shrinks the proposed window rectangle to the client rectangle by the style padding and
        /// writes it back; in the wParam 1 case the first rectangle, rcNewWindow, becomes the new
        /// client area on return. Base processing is never called, so Windows adds no standard
        /// frame around it.
        /// </summary>
        private void WmNcCalcSize(ref Message m)
        {
            if (m.WParam == IntPtr.Zero)
            {
                // The LPARAM points to a RECT.
                var rect = (RECT)m.GetLParam(typeof(RECT));
                // Passing true also lays the caption buttons out again for this window width, so
                // every frame recalculation, such as the one from InvalidateWindow, moves them.
                OnNonClientAreaCalcSize(ref rect, true);
                Marshal.StructureToPtr(rect, m.LParam, false);
            }
            else if (m.WParam == (IntPtr)1)
            {
                // The WPARAM is set to a value of 1 and the LPARAM points to an NCCALCSIZE_PARAMS structure.
                var nccsp = (User32.NCCALCSIZE_PARAMS)m.GetLParam(typeof(User32.NCCALCSIZE_PARAMS));
                OnNonClientAreaCalcSize(ref nccsp.rcNewWindow, true);
                Marshal.StructureToPtr(nccsp, m.LParam, false);
            }

            m.Result = IntPtr.Zero;
        }

        private void WmNcHitTest(ref Message m)
        {
            // lParam carries screen coordinates; they are made relative to the window's top-left
            // before testing.
            var point = PointToWindow(new Point(m.LParam.ToInt32()));
            m.Result = new IntPtr(OnNonClientAreaHitTest(point));
        }

        private void WmNcPaint(ref Message msg)
        {
            // wParam is the update region handle and is passed on as is; the foreground check
            // supplies the active flag.
            PaintNonClientArea(msg.HWnd, msg.WParam, Handle == User32.GetForegroundWindow());
            msg.Result = (IntPtr)1; // 0 if processed. Sadly, this breaks the title bar.
        }

        /// <summary>
        /// Repaints the frame in the active or inactive colors taken from wParam and returns 1 so
        /// the activation change goes ahead; a minimized window gets default handling only.
        /// </summary>
        private void WmNcActivate(ref Message msg)
        {
            bool active = msg.WParam == (IntPtr)1;
            if (WindowState == FormWindowState.Minimized)
            {
                DefWndProc(ref msg);
                return;
            }

            PaintNonClientArea(msg.HWnd, (IntPtr)1, active);
            msg.Result = (IntPtr)1;
        }

        private void WmSetText(ref Message msg)
        {
            // Default handling stores the new text first, then the whole frame is repainted.
            DefWndProc(ref msg);
            PaintNonClientArea(msg.HWnd, (IntPtr)1, Handle == User32.GetForegroundWindow());
        }

        private void WmEraseBkgnd(ref Message m)
        {
            // After background erasing, and likewise after each position change, UpdateWindowState
            // checks whether the maximize button has to show the restore image.
            base.WndProc(ref m);
            UpdateWindowState();
        }

        private void WmWindowPosChanging(ref Message m)
        {
            // Runs the default handling, then brings the clipping region in line with the
            // maximized state before the new position is applied.
            base.WndProc(ref m);
            UpdateWindowRegion();
            m.Result = IntPtr.Zero;
        }

        /// <summary>
        /// A maximized window sits at _maximizedPos, which is negative, so its outer strip lies off
        /// the work area; the region clips the window to the work area. Example: _maximizedPos (-8,
        /// -8) and a 1920 x 1040 work area give the region (8, 8)-(1928, 1048) in window
        /// coordinates.
        /// </summary>
        private void UpdateWindowRegion()
        {
            var windowPlacement = new User32.WINDOWPLACEMENT();
            windowPlacement.length = (uint)Marshal.SizeOf(windowPlacement);
            User32.GetWindowPlacement(Handle, out windowPlacement);

            bool maximized = windowPlacement.showCmd == User32.SW_MAXIMIZE;
            // Don't flicker the window unnecessarily.
            if (_maximized != null && (bool)_maximized == maximized)
                return;

            _maximized = maximized;

            if (maximized)
            {
                IntPtr monitor = User32.MonitorFromWindow(Handle, User32.MONITOR_DEFAULTTONEAREST);
                if (monitor == IntPtr.Zero)
                {
                    Logging.Error("Could not get monitor for window.");
                    return;
                }

                User32.MONITORINFO monitorInfo = new User32.MONITORINFO { cbSize = (uint)Marshal.SizeOf(typeof(User32.MONITORINFO)) };
                if (!User32.GetMonitorInfo(monitor, ref monitorInfo))
                {
                    Logging.Error("Could not get monitor info for window.");
                    return;
                }

                // Gets the region with negative coordinates (as _maximizedPos is negative)
                IntPtr region = Gdi32.CreateRectRgn(
                    -_maximizedPos.x,
                    -_maximizedPos.y,
                    monitorInfo.rcWork.Width - _maximizedPos.x,
                    monitorInfo.rcWork.Height - _maximizedPos.y);
                User32.SetWindowRgn(Handle, region, true);
            }
            else
            {
                // Leaving the maximized state removes the region, so the whole window shows again.
                User32.SetWindowRgn(Handle, IntPtr.Zero, false);
            }
        }

        private void WmWindowPosChanged(ref Message m)
        {
            base.WndProc(ref m);
            UpdateWindowState();
        }

        private void WmGetMinMaxInfo(ref Message m)
        {
            // Base handling fills in the default maximized position first; it is kept for the
            // padding, border width and region calculations.
            base.WndProc(ref m);

            var minMaxInfo = (User32.MINMAXINFO)m.GetLParam(typeof(User32.MINMAXINFO));

            _maximizedPos = minMaxInfo.ptMaxPosition;
        }

        /// <summary>
        /// Location is the form's screen position, so subtracting it gives window-relative
        /// coordinates. Example: form at (100, 50) and screen point (130, 60) give (30, 10).
        /// </summary>
        public Point PointToWindow(Point screenPoint)
        {
            return new Point(screenPoint.X - Location.X, screenPoint.Y - Location.Y);
        }

        protected override void SetClientSizeCore(int x, int y)
        {
            if (_compatibilityMode)
            {
                base.SetClientSizeCore(x, y);
                return;
            }

            // Computes the window size for the requested client size from the custom padding, then
            // records both through UpdateBounds so ClientSize reports x and y.
            Size = SizeFromClientSize(x, y, true);

            UpdateBounds(Location.X, Location.Y, Size.Width, Size.Height, x, y);
        }

        /// <summary>
        /// Finds the frame thickness by running the padding calculation on a 1000 x 1000 probe
        /// rectangle and adding the difference back. Example: a padding of 3 left, 3 right, 28 top
        /// and 3 bottom shrinks the probe to 994 x 969, so a client size of 800 x 600 gives 806 x
        /// 631.
        /// </summary>
        private Size SizeFromClientSize(int x, int y, bool updatebuttons)
        {
            var rect = new RECT(0, 0, 1000, 1000);
            OnNonClientAreaCalcSize(ref rect, updatebuttons);
            return new Size(x + (1000 - rect.Width), y + (1000 - rect.Height));
        }

        protected override Size SizeFromClientSize(Size clientSize)
        {
            if (_compatibilityMode)
                return base.SizeFromClientSize(clientSize);
            // The framework overload passes false, so only the size is computed and the caption
            // buttons keep their current bounds.
            return SizeFromClientSize(clientSize.Width, clientSize.Height, false);
        }

        /// <summary>
        /// Tests in a fixed order: visible caption buttons first, so the close button wins over the
        /// top-right resize corner, then the sizing edges with corners reaching SizingCornerOffset
        /// along each edge, then the title bar for dragging, then the rest of the padding as a
        /// non-sizing border, and last the client area. Example: width 800, sizing border 3 and
        /// offset 16 make (799, 10) HTTOPRIGHT and (400, 2) HTTOP.
        /// </summary>
        private int OnNonClientAreaHitTest(Point p)
        {
            // Before the style exists the whole window counts as client area.
            if (_formStyle == null)
                return (int)NcHitTestResult.HTCLIENT;

            foreach (var button in _captionButtons)
            {
                // Buttons whose code is at or below HTNOWHERE are never reported, and menu buttons
                // report HTBORDER, so no drag or resize starts from them.
                if (button.Visible && button.Bounds.Contains(p) && button.HitTestCode > NcHitTestResult.HTNOWHERE)
                    return (int)button.HitTestCode;
            }

            if (p.X <= _formStyle.SizingBorderWidth)
            {
                // Top-left corner.
                if (p.Y <= _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTTOPLEFT;
                // Bottom-left corner.
                if (p.Y >= Height - _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTBOTTOMLEFT;
                return (int)NcHitTestResult.HTLEFT;
            }
            if (p.X >= Width - _formStyle.SizingBorderWidth)
            {
                // Top-right corner.
                if (p.Y <= _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTTOPRIGHT;
                // Bottom-right corner.
                if (p.Y >= Height - _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTBOTTOMRIGHT;
                return (int)NcHitTestResult.HTRIGHT;
            }
            if (p.Y <= _formStyle.SizingBorderWidth)
            {
                // Left-top corner.
                if (p.X <= _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTTOPLEFT;
                // Right-top corner.
                if (p.X >= Width - _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTTOPRIGHT;
                return (int)NcHitTestResult.HTTOP;
            }
            if (p.Y >= Height - _formStyle.SizingBorderWidth)
            {
                // Left bottom corner.
                if (p.X <= _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTBOTTOMLEFT;
                // Right-bottom corner.
                if (p.X >= Width - _formStyle.SizingCornerOffset)
                    return (int)NcHitTestResult.HTBOTTOMRIGHT;
                return (int)NcHitTestResult.HTBOTTOM;
            }
            // This serves the dragging of the title bar.
            if (p.Y <= _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Top)
                return (int)NcHitTestResult.HTCAPTION;
            if (p.X <= _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Left || p.X >= Width - _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Right || p.Y >= Height - _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Bottom)
                return (int)NcHitTestResult.HTBORDER;
            return (int)NcHitTestResult.HTCLIENT;
        }

        private void WmNcMouseMove(ref Message msg)
        {
            // Mouse moves over the frame update the hover states; the message is not passed on.
            var point = PointToWindow(new Point(msg.LParam.ToInt32()));
            OnNonClientMouseMove(new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
            msg.Result = IntPtr.Zero;
        }

        private void WmNcMouseLeave(ref Message msg)
        {
            // Arrives through the leave tracking requested when a button is hovered; it ends hover
            // and press highlights.
            OnNonClientMouseLeave();
            msg.Result = IntPtr.Zero;
        }

        private void WmNclButtonDown(ref Message msg)
        {
            // wParam carries the hit-test code that OnNonClientMouseDown uses to pick the button.
            // When a caption button takes the press, default processing is skipped, so neither
            // moving nor the system's own button tracking starts; any other press, such as on the
            // title bar or an edge, goes to DefWndProc for dragging and sizing.
            var point = PointToWindow(new Point(msg.LParam.ToInt32()));
            var mouseEventArgs = new NonClientMouseEventArgs(MouseButtons.Left, 1, point.X, point.Y, 0, msg.WParam.ToInt32());
            OnNonClientMouseDown(mouseEventArgs);
            if (!mouseEventArgs.Handled)
                DefWndProc(ref msg);

            msg.Result = (IntPtr)1;
        }

        /// <summary>
        /// Shrinks a rectangle by a padding. Example: (0, 0, 800, 600) with padding 3, 28, 3, 3
        /// gives (3, 28, 794, 569).
        /// </summary>
        private static Rectangle ExcludePadding(Rectangle rectangle, Padding padding)
        {
            if (padding == Padding.Empty) return rectangle;

            return new Rectangle(
                rectangle.X + padding.Left,
                rectangle.Y + padding.Top,
                rectangle.Width - padding.Horizontal,
                rectangle.Height - padding.Vertical
                );
        }

        /// <summary>
        /// Painting is clipped to the ring between the window bounds and the client rectangle, so
        /// client content is never drawn over. The border uses an inset pen that keeps its full
        /// width inside the window, the title bar is filled inside the border, and the caption
        /// buttons are drawn over it last.
        /// </summary>
        private void OnNonClientAreaPaint(NonClientPaintEventArgs e)
        {
            if (_formStyle == null)
                return;

            var region = new Region(e.Bounds);
            region.Exclude(ExcludePadding(e.Bounds, _formStyle.ClientAreaPadding(_maximized, _maximizedPos)));
            e.Graphics.Clip = region;

            // Paint border.
            var borderPen = new Pen(e.Active ? ColorBorder : ColorBorderInactive)
            {
                Width = _formStyle.BorderWidth(_maximized, _maximizedPos),
                Alignment = PenAlignment.Inset
            };

            var borderRectangle = new Rectangle(0, 0, e.Bounds.Width, e.Bounds.Height);
            e.Graphics.DrawRectangle(borderPen, borderRectangle.X, borderRectangle.Y, borderRectangle.Width, borderRectangle.Height);

            // Paint title bar.
            Rectangle titleBar = new Rectangle(
                _formStyle.BorderWidth(_maximized, _maximizedPos),
                _formStyle.BorderWidth(_maximized, _maximizedPos),
                e.Bounds.Width - _formStyle.BorderWidth(_maximized, _maximizedPos) * 2,
                _formStyle.TitleHeight);
            
            using (var titleBrush = new SolidBrush(ColorTitleBar))
                e.Graphics.FillRectangle(titleBrush, titleBar);

            foreach (var captionButton in _captionButtons)
                captionButton.DrawButton(Handle, e.Graphics, _formStyle, false, e.Active);

            // The clip holds its own copy of the region.
            region.Dispose();
            borderPen.Dispose();
        }

        /// <summary>
        /// Gets the window DC, whose coordinates start at the window's top-left and include the
        /// frame, and paints the frame through OnNonClientAreaPaint; the DC is released even when
        /// painting throws.
        /// </summary>
        private void PaintNonClientArea(IntPtr hWnd, IntPtr hRgn, bool active)
        {
            RECT rect;
            if (!User32.GetWindowRect(hWnd, out rect))
                return;

            // This happens when minimizing in Explorer, for example.
            var formBounds = new Rectangle(0, 0, rect.right - rect.left, rect.bottom - rect.top);
            if (formBounds.Width == 0 || formBounds.Height == 0)
                return;

            // A region handle of 1 stands for the whole window.
            Region region = null;
            if (hRgn != (IntPtr)1)
                region = Region.FromHrgn(hRgn);

            IntPtr hdc = User32.GetWindowDC(hWnd);
            if (hdc == IntPtr.Zero)
            {
                Logging.Error("Failed to get HDC for NC area.");
                return;
            }

            try
            {
                using (var g = Graphics.FromHdc(hdc))
                {
                    OnNonClientAreaPaint(new NonClientPaintEventArgs(g, formBounds, region, active));
                }
            }
            finally
            {
                User32.ReleaseDC(Handle, hdc);
                if (region != null)
                    region.Dispose();
            }
        }

        /// <summary>
        /// Gives each button its style; the maximize button takes the restore images while the form
        /// is maximized, and UpdateWindowState keeps that choice current afterwards.
        /// </summary>
        private void UpdateButtonAppearance()
        {
            _fileButton.Appearance = _formStyle.MenuButton;
            _editButton.Appearance = _formStyle.MenuButton;
            _viewButton.Appearance = _formStyle.MenuButton;
            _windowButton.Appearance = _formStyle.MenuButton;
            _helpButton.Appearance = _formStyle.MenuButton;
            _debugButton.Appearance = _formStyle.MenuButton;

            _closeButton.Appearance = _formStyle.CloseButton;
            _minimizeButton.Appearance = _formStyle.MinimizeButton;
            _maximizeButton.Appearance = WindowState == FormWindowState.Maximized ? _formStyle.RestoreButton : _formStyle.MaximizeButton;
        }

        /// <summary>
        /// Forces a frame recalculation and repaint: SetWindowPos with SWP_DRAWFRAME and no move,
        /// size or z-order change makes Windows send WM_NCCALCSIZE, which lays the buttons out
        /// again, and RedrawWindow with RDW_FRAME and RDW_UPDATENOW repaints the frame at once.
        /// Before the handle exists or after disposal it does nothing.
        /// </summary>
        protected void InvalidateWindow()
        {
            if (IsDisposed || !IsHandleCreated)
                return;

            User32.SetWindowPos(Handle, IntPtr.Zero, 0, 0, 0, 0, User32.SWP_NOSIZE | User32.SWP_NOMOVE | User32.SWP_NOZORDER | User32.SWP_NOACTIVATE | User32.SWP_DRAWFRAME | User32.SWP_NOOWNERZORDER);
            User32.RedrawWindow(Handle, IntPtr.Zero, IntPtr.Zero, User32.RDW_FRAME | User32.RDW_UPDATENOW | User32.RDW_INVALIDATE);
        }

        /// <summary>
        /// Turns a window rectangle into its client rectangle by subtracting the padding for the
        /// current maximized state; with update set it first lays the caption buttons out for that
        /// width. Before the style exists the rectangle is left unchanged, so client and window
        /// match.
        /// </summary>
        private void OnNonClientAreaCalcSize(ref RECT bounds, bool update)
        {
            if (_formStyle == null)
                return;

            if (update)
                UpdateCaptionButtonBounds(ref bounds);

            var clientRect = new Rectangle(
                bounds.left + _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Left,
                bounds.top + _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Top,
                bounds.Width - _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Horizontal,
                bounds.Height - _formStyle.ClientAreaPadding(_maximized, _maximizedPos).Vertical);

            bounds = new RECT(clientRect.Left, clientRect.Top, clientRect.Right, clientRect.Bottom);
        }

        /// <summary>
        /// Lays the window buttons out from the right edge inward and the menu buttons from the
        /// left edge onward, all at the top border offset held in top. The right pass runs over the
        /// list reversed, so close ends rightmost. Example: width 800, border 3 and 33 px buttons
        /// put close at 764, maximize at 731 and minimize at 698.
        /// </summary>
        private void UpdateCaptionButtonBounds(ref RECT windowRect)
        {
            int top = _formStyle.BorderWidth(_maximized, _maximizedPos);
            int right = windowRect.Width - _formStyle.BorderWidth(_maximized, _maximizedPos);

            foreach (var captionButton in _rightCaptionButtons.Reverse<CaptionButton>())
            {
                // Window buttons are expected to have no text and menu buttons to have text.
                Check.True(string.IsNullOrEmpty(captionButton.Text));
                if (!captionButton.Visible)
                    continue;

                right -= captionButton.Appearance.Size.Width;

                captionButton.Bounds = new Rectangle(right, top, captionButton.Appearance.Size.Width,
                    captionButton.Appearance.Size.Height);
            }

            // windowButtonsLeft is the left edge of the leftmost visible window button, the limit the
            // menu buttons must not cross.
            int windowButtonsLeft = right;
            right = _formStyle.BorderWidth(_maximized, _maximizedPos);
            using (var graphics = CreateGraphics())
            {
                using (var nativeFormat = CaptionButton.NewStringFormat())
                {
                    foreach (var captionButton in _leftCaptionButtons)
                    {
                        Check.True(!string.IsNullOrEmpty(captionButton.Text));
                        if (!captionButton.Visible)
                            continue;

                        // Width is the measured text plus the horizontal title padding, with 0.5
                        // added so the truncation below rounds. Example: 30.2 px of text and 12 px
                        // of padding give 42.7, stored as 42.
                        var sizef = graphics.MeasureString(captionButton.Text, _formStyle.TitleFont, new SizeF(float.MaxValue, float.MaxValue), nativeFormat);
                        double width = sizef.Width + _formStyle.TitlePadding.Horizontal + 0.5;
                        // A button that would reach past windowButtonsLeft gets zero width and takes
                        // no space; later buttons are still tried, so a narrower one further on may
                        // still fit. A zero-width button stays Visible, but its empty bounds never
                        // match a hit test.
                        if (right + width > windowButtonsLeft)
                        {
                            width = 0; // Hide the button when it doesn't fit.
                        }

                        captionButton.Appearance.Size.Width = (int)width;
                        captionButton.Bounds = new Rectangle(right, top,
                            captionButton.Appearance.Size.Width,
                            captionButton.Appearance.Size.Height);

                        right += captionButton.Appearance.Size.Width;
                    }
                }
            }
        }

        /// <summary>
        /// The cursor left the frame: hovered and pressed buttons go back to Normal, while an
        /// Expanded button keeps its look while its menu is open.
        /// </summary>
        private void OnNonClientMouseLeave()
        {
            foreach (var button in _captionButtons.Where(b => b.State != CaptionButtonState.Normal && b.State != CaptionButtonState.Expanded))
            {
                button.State = CaptionButtonState.Normal;
                DrawButton(button);
            }
        }

        /// <summary>
        /// Matches the press to a caption button by both hit-test code and bounds, since all menu
        /// buttons share HTBORDER with the plain border; other buttons are reset first. A menu
        /// button opens its drop-down, while a window button takes capture, is drawn Pressed, and
        /// waits for WmLButtonUp to click. Handled tells WmNclButtonDown to skip default
        /// processing.
        /// </summary>
        protected void OnNonClientMouseDown(NonClientMouseEventArgs args)
        {
            if (args.Button != MouseButtons.Left)
                return;

            var buttons = _captionButtons.Where(x => (int)x.HitTestCode == args.HitTest).Where(x => x.Bounds.Contains(args.Location)).ToList();
            Check.True(buttons.Count < 2);
            if (buttons.Count == 0)
                return;

            var button = buttons.First();

            foreach (var b in _captionButtons.Where(b => b != button && b.State != CaptionButtonState.Normal))
            {
                b.State = CaptionButtonState.Normal;
                DrawButton(b);
            }

            if (button.Menu != Menus.None)
            {
                // Show context menu.

                // We don't display the menu when it has been hidden to close it. Hackish.
                if (_collapsedButton == null || _collapsedButton.Item1 != button || DateTime.Now.Subtract(_collapsedButton.Item2).TotalMilliseconds > 100)
                {
                    button.State = CaptionButtonState.Expanded;
                    DrawButton(button);

                    // Fire the click when the state is already set.
                    button.OnClick();
                }
            }
            else
            {
                // Capture routes the following mouse moves and the release to WmMouseMove and
                // WmLButtonUp, even outside the window.
                User32.SetCapture(Handle);
                _capturedButton = button;

                // Without this, clicking on the button only sends OnNonClientMouseMove.
                button.State = CaptionButtonState.Pressed;

                DrawButton(button);
            }

            args.Handled = true;
        }

        /// <summary>
        /// Switches the maximize button between the maximize and restore styles to match
        /// WindowState, redrawing only when the style changes.
        /// </summary>
        private void UpdateWindowState()
        {
            if (_formStyle == null)
                return;

            FormButtonStyle maximizeButtonStyle = WindowState == FormWindowState.Maximized ? _formStyle.RestoreButton : _formStyle.MaximizeButton;
            if (maximizeButtonStyle != _maximizeButton.Appearance)
            {
                _maximizeButton.Appearance = maximizeButtonStyle;
                DrawButton(_maximizeButton);
            }
        }

        /// <summary>
        /// Repaints one button straight onto the window DC without a full frame repaint; skipped
        /// before the handle exists.
        /// </summary>
        private void DrawButton(CaptionButton button)
        {
            if (IsHandleCreated)
            {
                IntPtr hdc = User32.GetWindowDC(Handle);
                if (hdc == IntPtr.Zero)
                {
                    Logging.Error("Failed to get HDC for button.");
                    return;
                }
                using (var g = Graphics.FromHdc(hdc))
                {
                    button.DrawButton(Handle, g, _formStyle, true, Handle == User32.GetForegroundWindow());
                }
                User32.ReleaseDC(Handle, hdc);
            }
        }

        /// <summary>
        /// The button under the cursor becomes Over and is redrawn once, and each time that happens
        /// leave tracking is requested so WM_NCMOUSELEAVE can reset it. Every other button not in
        /// Normal, whatever its state, is reset and redrawn.
        /// </summary>
        private void OnNonClientMouseMove(MouseEventArgs mouseEventArgs)
        {
            foreach (var button in _captionButtons)
            {
                if (button.Visible && button.Bounds.Contains(mouseEventArgs.X, mouseEventArgs.Y) && button.HitTestCode > NcHitTestResult.HTNOWHERE)
                {
                    if (button.State == CaptionButtonState.Over)
                        continue;

                    button.State = CaptionButtonState.Over;
                    DrawButton(button);
                    TrackMouseEvent();
                }
                else
                {
                    if (button.State != CaptionButtonState.Normal)
                    {
                        button.State = CaptionButtonState.Normal;
                        DrawButton(button);
                    }
                }
            }
        }

        /// <summary>
        /// Asks for one WM_NCMOUSELEAVE when the cursor leaves the window's frame; a failure is
        /// only logged.
        /// </summary>
        private void TrackMouseEvent()
        {
            User32.TRACKMOUSEEVENT tme = new User32.TRACKMOUSEEVENT
            {
                cbSize = (uint)Marshal.SizeOf(typeof(User32.TRACKMOUSEEVENT)),
                // We want to be notified when the cursor leaves this window.
                dwFlags = (uint)User32.TrackMouseEventFlags.TME_NONCLIENT | (uint)User32.TrackMouseEventFlags.TME_LEAVE,
                hwndTrack = Handle,
                // The number of milliseconds before WM_NCMOUSEHOVER is generated (we don't care).
                dwHoverTime = uint.MaxValue
            };

            if (!User32.TrackMouseEvent(ref tme))
                Logging.Error(string.Format("TrackMouseEvent: {0}", Marshal.GetLastWin32Error()));
        }

        private static int _sMessageId;
        /// <summary>
        /// Names the drop-down a caption button opens; None, the default, marks the window buttons,
        /// which OnNonClientMouseDown sends down the capture and press path instead.
        /// </summary>
        public enum Menus
        {
            None,
            File,
            Edit,
            View,
            Window,
            Help,
            Debug
        }
    }
}
