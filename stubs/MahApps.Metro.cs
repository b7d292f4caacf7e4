/*
 * Replaces the MahApps.Metro library (namespaces MahApps.Metro.Controls and
 * MahApps.Metro.Controls.Dialogs): a PLAIN STAND-IN, not rebuilt. It is WPF, so it is compiled here
 * but not run. It holds only what the project's files use: MetroWindow, the target of a `Window`
 * alias, and ProgressRing, a control with an IsActive flag that draws nothing of its own. The
 * Dialogs namespace is only imported, so it is declared empty.
 */
namespace MahApps.Metro.Controls
{
    public class MetroWindow : System.Windows.Window
    {
    }

    public class ProgressRing : System.Windows.Controls.Control
    {
        public bool IsActive { get; set; }
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
}
