/*
 * WPF application object that keeps running until shut down explicitly.
 */
using System.Windows;

namespace Desktop
{
    public class WpfApplication : Application
    {
        public WpfApplication()
        {
            this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }
    }
}
