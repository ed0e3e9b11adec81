/*
 * Wraps each top-level TocNode in a TocNodeViewModel, all sharing one HelpApiShim, so every node
 * in the tree later loads its children through that same instance.
 */
using System.Collections.ObjectModel;

namespace Microsoft.HelpViewerKeywordIndex
{
    /// <summary>
    /// The top-level nodes of the Contents tree.
    /// </summary>
    public class RootNodeViewModel
    {
        public RootNodeViewModel(ObservableCollection<TocNode> nodes)
        {
            HelpApiShim api = new HelpApiShim();
            RootNodes = new ObservableCollection<TocNodeViewModel>();
            foreach (TocNode node in nodes)
                RootNodes.Add(new TocNodeViewModel(node, api));
        }

        public ObservableCollection<TocNodeViewModel> RootNodes { get; private set; }
    }
}
