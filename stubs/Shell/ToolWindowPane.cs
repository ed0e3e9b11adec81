// Stand-in for the IDE's tool window pane: a caption, the WPF content and the frame that shows it.
namespace Microsoft.VisualStudio.Shell
{
    public class ToolWindowPane
    {
        public string Caption { get; set; }

        public object Content { get; set; }

        public object Frame { get; internal set; }
    }
}
