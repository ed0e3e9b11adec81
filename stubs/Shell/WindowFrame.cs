// Stand-in for the IDE's window frame: shows a tool window pane's content in a WPF window.
using System.Windows;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.VisualStudio.Shell
{
    internal class WindowFrame : IVsWindowFrame
    {
        private readonly ToolWindowPane pane;
        private Window window;

        internal WindowFrame(ToolWindowPane pane)
        {
            this.pane = pane;
        }

        public int Show()
        {
            if (window == null)
            {
                window = new Window { Title = pane.Caption, Content = pane.Content };
                // A closed window gives its content back for the next Show.
                window.Closed += (sender, e) => { window.Content = null; window = null; };
            }
            window.Show();
            window.Activate();
            return 0;
        }
    }
}
