using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell;

namespace Microsoft.HelpViewerKeywordIndex
{
    /// <summary>
    /// The tool window the package shows, holding the keyword index control.
    /// </summary>
    [Guid(GuidList.guidToolWindowPersistanceString)]
    public class KeywordIndexToolWindow : ToolWindowPane
    {
        public KeywordIndexToolWindow()
        {
            this.Caption = Resources.ToolWindowTitle;
            this.Content = new HelpViewerKeywordIndex();
        }
    }
}
