/*
 * The program's own Windows API declarations: the user32, kernel32, gdi32 and uxtheme functions
 * the windows call, with the constants, structures and enums they pass, at their real Windows
 * values and layouts. The three _JALTETRA messages are registered by fixed names, so every running
 * instance gets the same ids and can post them to the others with HWND_BROADCAST;
 * ApplicationHiddenWindow receives them. User32.GetWindowText returns a window's title as a string.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Desktop
{
    public static class Win32
    {
        /// <summary>
        /// RegisterWindowMessage returns the same id in every process for the same string, and zero
        /// if registration fails. These three fields are set when the Win32 class is first used, so
        /// that first use makes the three native calls.
        /// </summary>
        public static readonly uint WM_ACTIVATE_JALTETRA = User32.RegisterWindowMessage("Jaltetra.Desktop.WM_ACTIVATE_JALTETRA");
        public static readonly uint WM_EXIT_JALTETRA = User32.RegisterWindowMessage("Jaltetra.Desktop.WM_EXIT_JALTETRA");
        public static readonly uint WM_CRASH_JALTETRA = User32.RegisterWindowMessage("Jaltetra.Desktop.WM_CRASH_JALTETRA");

        [StructLayout(LayoutKind.Sequential)]
        public struct POINT
        {
            /// <summary>
            /// Two 32-bit ints in sequence make this the same 8-byte layout as the native POINT, so
            /// it can sit inside the structs below.
            /// </summary>
            public int x;
            public int y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// right and bottom lie one past the last pixel, so the rectangle covers left through
            /// right-1 and top through bottom-1.
            /// </summary>
            public int left;
            public int top;
            public int right;
            public int bottom;

            public RECT(int left, int top, int right, int bottom)
            {
                this.left = left;
                this.top = top;
                this.right = right;
                this.bottom = bottom;
            }

            /// <summary>
            /// For example, new RECT(10, 20, 110, 70) gives Width 100 and Height 50. A rectangle
            /// with right below left gives a negative width.
            /// </summary>
            public int Width
            {
                get { return right - left; }
            }

            public int Height
            {
                get { return bottom - top; }
            }
        }

        /// <summary>
        /// WM_NCHITTEST results. The order matters to callers: codes at or below HTNOWHERE are
        /// never reported for a caption button.
        /// </summary>
        public enum NcHitTestResult
        {
            /// <summary>
            /// HTTRANSPARENT tells the default window procedure to pass the hit test to the window
            /// underneath in the same thread.
            /// </summary>
            HTTRANSPARENT = -1,
            HTNOWHERE = 0,
            HTCLIENT = 1,
            HTCAPTION = 2,
            HTMINBUTTON = 8,
            HTMAXBUTTON = 9,
            /// <summary>
            /// Codes 10 through 17 are the resize edges and corners, and they are contiguous.
            /// HTCLOSE at 20 leaves 19 without a member here.
            /// </summary>
            HTLEFT = 10,
            HTRIGHT = 11,
            HTTOP = 12,
            HTTOPLEFT = 13,
            HTTOPRIGHT = 14,
            HTBOTTOM = 15,
            HTBOTTOMLEFT = 16,
            HTBOTTOMRIGHT = 17,
            HTBORDER = 18,
            HTCLOSE = 20,
        }

        public static class User32
        {
            /// <summary>
            /// This is an int, so it must be cast to IntPtr before it is passed as PostMessage's
            /// hWnd. A message posted to it reaches every top-level window.
            /// </summary>
            public const int HWND_BROADCAST = 0xFFFF;

            /// <summary>
            /// This has the same value as WindowMessage.WM_SYSCOMMAND. It is a uint so it can be
            /// passed directly as PostMessage's Msg.
            /// </summary>
            public const uint WM_SYSCOMMAND = 0x0112;

            /// <summary>
            /// The system uses the low four bits of a WM_SYSCOMMAND wParam, so a received wParam
            /// can differ from these codes in those bits.
            /// </summary>
            public const int SC_MINIMIZE = 0xF020;
            public const int SC_MAXIMIZE = 0xF030;
            public const int SC_CLOSE = 0xF060;
            public const int SC_KEYMENU = 0xF100;
            public const int SC_RESTORE = 0xF120;

            /// <summary>
            /// Menu flags are ORed together. MF_STRING is zero, so a plain text item needs no flag
            /// of its own. With MF_BYPOSITION, the position argument is a zero-based index.
            /// </summary>
            public const int MF_STRING = 0x0000;
            public const int MF_GRAYED = 0x0001;
            public const int MF_CHECKED = 0x0008;
            public const int MF_POPUP = 0x0010;
            public const int MF_BYPOSITION = 0x0400;
            public const int MF_SEPARATOR = 0x0800;

            public const uint SWP_NOSIZE = 0x0001;
            public const uint SWP_NOMOVE = 0x0002;
            public const uint SWP_NOZORDER = 0x0004;
            public const uint SWP_NOACTIVATE = 0x0010;
            /// <summary>
            /// SWP_FRAMECHANGED and SWP_DRAWFRAME share the value 0x20. Either one makes
            /// SetWindowPos send WM_NCCALCSIZE, so the frame is recalculated.
            /// </summary>
            public const uint SWP_FRAMECHANGED = 0x0020;
            public const uint SWP_DRAWFRAME = 0x0020;
            public const uint SWP_NOOWNERZORDER = 0x0200;

            /// <summary>
            /// ORing RDW_FRAME with RDW_INVALIDATE also invalidates the non-client area, which
            /// brings a WM_NCPAINT. RDW_UPDATENOW paints before RedrawWindow returns.
            /// </summary>
            public const uint RDW_INVALIDATE = 0x0001;
            public const uint RDW_UPDATENOW = 0x0100;
            public const uint RDW_FRAME = 0x0400;

            public const uint SW_MAXIMIZE = 3;

            /// <summary>
            /// With this flag, MonitorFromWindow returns the closest monitor when the window is on
            /// none, rather than a null handle.
            /// </summary>
            public const uint MONITOR_DEFAULTTONEAREST = 2;

            /// <summary>
            /// The window messages the code handles, typed so that a message's int id can be cast
            /// to this enum.
            /// </summary>
            public enum WindowMessage
            {
                WM_CREATE = 0x0001,
                WM_SETTEXT = 0x000C,
                WM_ERASEBKGND = 0x0014,
                WM_GETMINMAXINFO = 0x0024,
                WM_WINDOWPOSCHANGING = 0x0046,
                WM_WINDOWPOSCHANGED = 0x0047,
                WM_NCCALCSIZE = 0x0083,
                WM_NCHITTEST = 0x0084,
                WM_NCPAINT = 0x0085,
                WM_NCACTIVATE = 0x0086,
                WM_NCMOUSEMOVE = 0x00A0,
                WM_NCLBUTTONDOWN = 0x00A1,
                WM_SYSCOMMAND = 0x0112,
                WM_MOUSEMOVE = 0x0200,
                WM_LBUTTONUP = 0x0202,
                WM_CAPTURECHANGED = 0x0215,
                WM_NCMOUSELEAVE = 0x02A2,
            }

            [Flags]
            public enum WindowPlacementFlag : uint
            {
                /// <summary>
                /// In WINDOWPLACEMENT.flags, this makes a minimized window restore to maximized.
                /// </summary>
                WPF_RESTORETOMAXIMIZED = 0x0002,
            }

            [Flags]
            public enum TrackMouseEventFlags : uint
            {
                /// <summary>
                /// TME_LEAVE combined with TME_NONCLIENT asks for WM_NCMOUSELEAVE rather than
                /// WM_MOUSELEAVE. Tracking ends after each leave, so it must be requested again.
                /// </summary>
                TME_LEAVE = 0x00000002,
                TME_NONCLIENT = 0x00000010,
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct WINDOWPLACEMENT
            {
                /// <summary>
                /// length must be set to the struct's size, 44 bytes, before calling
                /// GetWindowPlacement or SetWindowPlacement. The size is 3×4 for the uints, plus
                /// 2×8 for the POINTs, plus 16 for the RECT.
                /// </summary>
                public uint length;
                public uint flags;
                public uint showCmd;
                public POINT ptMinPosition;
                public POINT ptMaxPosition;
                public RECT rcNormalPosition;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct MONITORINFO
            {
                /// <summary>
                /// cbSize must be set to 40 before calling GetMonitorInfo. rcWork is the monitor
                /// area minus taskbars and other docked bars.
                /// </summary>
                public uint cbSize;
                public RECT rcMonitor;
                public RECT rcWork;
                public uint dwFlags;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct MINMAXINFO
            {
                /// <summary>
                /// WM_GETMINMAXINFO's lParam points to this struct, which is five POINTs and 40
                /// bytes. ptMaxSize and ptMaxPosition govern the maximized window.
                /// </summary>
                public POINT ptReserved;
                public POINT ptMaxSize;
                public POINT ptMaxPosition;
                public POINT ptMinTrackSize;
                public POINT ptMaxTrackSize;
            }

            /// <summary>
            /// The three rectangles of the native rgrc array, in order, then the WINDOWPOS pointer.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            public struct NCCALCSIZE_PARAMS
            {
                /// <summary>
                /// On entry, when wParam is true, rcNewWindow holds the proposed window rectangle.
                /// Whatever it holds on return becomes the new client area.
                /// </summary>
                public RECT rcNewWindow;
                public RECT rcOldWindow;
                public RECT rcOldClient;
                /// <summary>
                /// Because this field is pointer-sized, the struct is 52 bytes in a 32-bit process
                /// and 56 in a 64-bit one.
                /// </summary>
                public IntPtr lppos;
            }

            [StructLayout(LayoutKind.Sequential)]
            public struct TRACKMOUSEEVENT
            {
                /// <summary>
                /// cbSize must match the process bitness: 16 bytes in a 32-bit process, and 24 in a
                /// 64-bit one, where hwndTrack is 8 bytes and padding follows dwHoverTime.
                /// </summary>
                public uint cbSize;
                public uint dwFlags;
                public IntPtr hwndTrack;
                public uint dwHoverTime;
            }

            /// <summary>
            /// Returning true continues the enumeration. Returning false stops it, and EnumWindows
            /// then returns false.
            /// </summary>
            public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            internal static extern uint RegisterWindowMessage(string lpString);

            [DllImport("user32.dll")]
            public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

            [DllImport("user32.dll")]
            public static extern IntPtr GetForegroundWindow();

            [DllImport("user32.dll")]
            public static extern bool SetForegroundWindow(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool ShowWindow(IntPtr hWnd, uint nCmdShow);

            /// <summary>
            /// The return value is the window's thread id; the owning process id comes back through
            /// the out parameter.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint lpdwProcessId);

            [DllImport("user32.dll")]
            public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            private static extern int GetWindowTextLength(IntPtr hWnd);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int nMaxCount);

            /// <summary>
            /// The window's title; an empty string when it has none. The buffer holds the length
            /// plus the terminating null.
            /// </summary>
            public static string GetWindowText(IntPtr hWnd)
            {
                var text = new StringBuilder(GetWindowTextLength(hWnd) + 1);
                // nMaxCount includes the terminating null. A title that grows between the two
                // calls is therefore cut to the earlier length.
                GetWindowText(hWnd, text, text.Capacity);
                return text.ToString();
            }

            [DllImport("user32.dll")]
            public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

            [DllImport("user32.dll")]
            public static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

            [DllImport("user32.dll")]
            public static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

            [DllImport("user32.dll")]
            public static extern bool SetWindowPlacement(IntPtr hWnd, ref WINDOWPLACEMENT lpwndpl);

            [DllImport("user32.dll")]
            public static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            public static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);

            /// <summary>
            /// Once SetWindowRgn succeeds, the system owns hRgn, so the caller must not delete it.
            /// Passing IntPtr.Zero removes the window region.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern int SetWindowRgn(IntPtr hWnd, IntPtr hRgn, bool bRedraw);

            /// <summary>
            /// The DC covers the whole window, including the non-client frame. Each DC must be
            /// returned through ReleaseDC with the same hWnd.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern IntPtr GetWindowDC(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

            [DllImport("user32.dll")]
            public static extern bool RedrawWindow(IntPtr hWnd, IntPtr lprcUpdate, IntPtr hrgnUpdate, uint flags);

            /// <summary>
            /// SetCapture returns the previous capture window. The window that loses capture
            /// receives WM_CAPTURECHANGED.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern IntPtr SetCapture(IntPtr hWnd);

            [DllImport("user32.dll")]
            public static extern bool ReleaseCapture();

            [DllImport("user32.dll", SetLastError = true)]
            public static extern bool TrackMouseEvent(ref TRACKMOUSEEVENT lpEventTrack);

            /// <summary>
            /// With bRevert false, GetSystemMenu returns the window's own modifiable copy of the
            /// system menu. With true, it resets the menu to the default.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

            [DllImport("user32.dll")]
            public static extern int GetMenuItemCount(IntPtr hMenu);

            /// <summary>
            /// Deleting by position moves later items down one index. Deleting from
            /// GetMenuItemCount - 1 toward zero therefore keeps the remaining indices valid.
            /// </summary>
            [DllImport("user32.dll")]
            public static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);

            [DllImport("user32.dll", CharSet = CharSet.Unicode)]
            private static extern bool AppendMenu(IntPtr hMenu, uint uFlags, IntPtr uIDNewItem, string lpNewItem);

            /// <summary>
            /// Callers pass the item id, or with MF_POPUP the submenu handle, as an int; it is
            /// sign-extended to the pointer-sized UINT_PTR the function takes, as handles are.
            /// </summary>
            public static bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem)
            {
                return AppendMenu(hMenu, (uint)uFlags, (IntPtr)uIDNewItem, lpNewItem);
            }

            [DllImport("user32.dll")]
            public static extern IntPtr CreatePopupMenu();
        }

        public static class Kernel32
        {
            [DllImport("kernel32.dll")]
            public static extern bool AllocConsole();
        }

        public static class Gdi32
        {
            [DllImport("gdi32.dll")]
            public static extern IntPtr CreateRectRgn(int nLeftRect, int nTopRect, int nRightRect, int nBottomRect);
        }

        public static class UxTheme
        {
            /// <summary>
            /// ExactSpelling is set because uxtheme exports this function under one name, with no A
            /// or W variant. The int result is an HRESULT, where 0 means success.
            /// </summary>
            [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
            public static extern int SetWindowTheme(IntPtr hWnd, string pszSubAppName, string pszSubIdList);
        }
    }
}
