/*
 * Wraps a TocNode for a tree view. Title and Url are passed straight through, Children is filled
 * from the shared HelpApiShim the first time IsExpanded turns true, and each real change of
 * IsExpanded raises PropertyChanged.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Microsoft.HelpViewerKeywordIndex
{
    /// <summary>
    /// A table of contents node; until it is first expanded, a node with children holds a null child.
    /// </summary>
    public class TocNodeViewModel : INotifyPropertyChanged
    {
        private readonly TocNode node;
        private readonly HelpApiShim api;
        private bool isExpanded;

        public TocNodeViewModel(TocNode node, HelpApiShim api)
        {
            this.node = node;
            this.api = api;
            Children = new ObservableCollection<TocNodeViewModel>();
            if (node.HasChildren)
                Children.Add(null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<TocNodeViewModel> Children { get; private set; }

        public string Title
        {
            get { return node.Title; }
        }

        public string Url
        {
            get { return node.Url; }
        }

        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // An unchanged value returns early, so writing back the same value raises no
                // second notification and triggers no load.
                if (value == isExpanded)
                    return;
                isExpanded = value;
                // Remove(null) succeeds only while the placeholder is there. Children are
                // therefore fetched once, collapsing and expanding again adds nothing, and a node
                // without children never calls GetTocNodes.
                if (isExpanded && Children.Remove(null))
                {
                    foreach (TocNode child in api.GetTocNodes(node))
                        Children.Add(new TocNodeViewModel(child, api));
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }
    }
}
