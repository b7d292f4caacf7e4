/*
 * Developer window that fails on purpose in many ways, to check how each failure is caught and
 * reported. Each button pairs one failure kind (a thrown exception, a false Debug.Assert,
 * Crash.Abort, Crash.CheckFail or Crash.Segfault) with one context. The contexts are the UI-thread
 * click handler itself, an async void handler, an awaited Task.Run, and a Task.Run whose task is
 * dropped. The last button posts a broadcast window message instead. Debug.Assert is compiled only
 * when DEBUG is defined, so the assert buttons do nothing in other builds.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Desktop
{
    /// <summary>
    /// Interaction logic for CrashDialog.xaml
    /// </summary>
    public partial class CrashDialog : Window
    {
        public CrashDialog()
        {
            InitializeComponent();
        }

        private void OnClick_MainThreadException(object sender, RoutedEventArgs e)
        {
            throw new Exception();
        }

        private void OnClick_MainThreadTraceAssert(object sender, RoutedEventArgs e)
        {
            Debug.Assert(false);
        }

        private void OnClick_MainThreadAbort(object sender, RoutedEventArgs e)
        {
            Crash.Abort();
        }

        private void OnClick_MainThreadCheckFail(object sender, RoutedEventArgs e)
        {
            Crash.CheckFail();
        }

        private void OnClick_MainThreadSegfault(object sender, RoutedEventArgs e)
        {
            Crash.Segfault();
        }

        /// <summary>
        /// With no await, the body runs synchronously on the UI thread. However, an exception
        /// leaving an async void method is rethrown on the dispatcher's synchronization context
        /// instead of returning to the click dispatch.
        /// </summary>
        private async void OnClick_AsyncException(object sender, RoutedEventArgs e)
        {
            throw new Exception();
        }

        private async void OnClick_AsyncTraceAssert(object sender, RoutedEventArgs e)
        {
            Debug.Assert(false);
        }

        private async void OnClick_AsyncAbort(object sender, RoutedEventArgs e)
        {
            Crash.Abort();
        }

        private async void OnClick_AsyncCheckFail(object sender, RoutedEventArgs e)
        {
            Crash.CheckFail();
        }

        private async void OnClick_AsyncSegfault(object sender, RoutedEventArgs e)
        {
            Crash.Segfault();
        }

        private async void OnClick_TaskException(object sender, RoutedEventArgs e)
        {
            // The delegate runs on a thread-pool thread. Its exception is stored in the task and
            // rethrown on the UI thread by the await below, which then takes the async void path.
            await Task.Run(() => {
                throw new Exception();
            });
        }

        private async void OnClick_TaskTraceAssert(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => {
                Debug.Assert(false);
            });
        }

        private async void OnClick_TaskAbort(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => {
                Crash.Abort();
            });
        }

        private async void OnClick_TaskCheckFail(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => {
                Crash.CheckFail();
            });
        }

        private async void OnClick_TaskSegfault(object sender, RoutedEventArgs e)
        {
            await Task.Run(() => {
                Crash.Segfault();
            });
        }

        /// <summary>
        /// The task is discarded, so its exception is never observed. It can surface only through
        /// TaskScheduler.UnobservedTaskException once the task is finalized.
        /// </summary>
        private void OnClick_UnobservedTaskException(object sender, RoutedEventArgs e)
        {
            Task.Run(() => {
                throw new Exception();
            });
        }

        private void OnClick_UnobservedTaskTraceAssert(object sender, RoutedEventArgs e)
        {
            Task.Run(() => {
                Debug.Assert(false);
            });
        }

        private void OnClick_UnobservedTaskAbort(object sender, RoutedEventArgs e)
        {
            Task.Run(() => {
                Crash.Abort();
            });
        }

        private void OnClick_UnobservedTaskCheckFail(object sender, RoutedEventArgs e)
        {
            Task.Run(() => {
                Crash.CheckFail();
            });
        }

        private void OnClick_UnobservedTaskSegfault(object sender, RoutedEventArgs e)
        {
            Task.Run(() => {
                Crash.Segfault();
            });
        }

        private void OnClick_WinFormsException(object sender, RoutedEventArgs e)
        {
            // PostMessage with HWND_BROADCAST queues the message for every top-level window and
            // returns at once. Any resulting failure therefore happens later, while that message
            // is handled, not inside this click.
            Win32.User32.PostMessage(new IntPtr(Win32.User32.HWND_BROADCAST), Win32.WM_CRASH_JALTETRA, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
