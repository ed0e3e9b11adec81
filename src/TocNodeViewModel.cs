using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Microsoft.HelpViewerKeywordIndex
{
    /// <summary>
    /// A table of contents node in the tree; a node with children holds a placeholder child, so
    /// the tree shows an expander, until it is first expanded and its children are loaded.
    /// </summary>
    public class TocNodeViewModel : INotifyPropertyChanged
    {
        private static readonly TocNodeViewModel placeholder = new TocNodeViewModel();

        private readonly TocNode node;
        private readonly HelpApiShim api;
        private bool isExpanded;

        private TocNodeViewModel()
        {
        }

        public TocNodeViewModel(TocNode node, HelpApiShim api)
        {
            this.node = node;
            this.api = api;
            Children = new ObservableCollection<TocNodeViewModel>();
            if (node.HasChildren)
                Children.Add(placeholder);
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

        /// <summary>
        /// Expanding the node the first time loads its children from the help agent.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value == isExpanded)
                    return;
                isExpanded = value;
                if (isExpanded && Children.Remove(placeholder))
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
