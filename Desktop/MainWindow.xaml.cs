/*
 * Declares shared types for the main window: caption button states, update results, and a layout
 * record saved as XML in settings that lists each open window's position, size, state and document
 * identifiers.
 */
using System;
using System.Diagnostics;
using System.Windows.Media;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using System.Windows;
using Window = MahApps.Metro.Controls.MetroWindow;
using System.Collections.Generic;

namespace Desktop
{
    public enum CaptionButtonState
    {
        Normal,
        Over,
        Pressed,
        Expanded
    };

    [Serializable]
    [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
    public class WindowState
    {
        [Serializable]
        [System.Configuration.SettingsSerializeAs(System.Configuration.SettingsSerializeAs.Xml)]
        public class OpenWindow
        {
            /// <summary>
            /// A record created without saved values places the window at 0,0 with size 1024 by
            /// 700.
            /// </summary>
            public System.Drawing.Point Location = new System.Drawing.Point(0, 0);
            public System.Drawing.Size Size = new System.Drawing.Size(1024, 700);
            public System.Windows.Forms.FormWindowState State;
            public bool RestoreToMaximized;
            public string ObjectId;
            public string SecretPath;
            public string UserId;
        }

        /// <summary>
        /// Starts empty rather than null, so a new state can be iterated at once.
        /// </summary>
        public List<OpenWindow> OpenWindows = new List<OpenWindow>();
    }

    public enum AppUpdateResult
    {
        Running,
        UpToDate,
        Success,
        Error,
        Debug,
    }
}
