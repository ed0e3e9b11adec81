/*
 * Holds one table-of-contents entry from the help agent; its Id is sent back to request its
 * children, and HasChildren tells the tree whether the node can expand.
 */
using System.Collections.ObjectModel;

namespace Microsoft.HelpViewerKeywordIndex
{
    public class TocNode
    {
        public TocNode(string title, string url, string id, bool hasChildren)
        {
            Url = url;
            Id = id;
            Title = title;
            HasChildren = hasChildren;
        }

        public TocNode()
        {
            Children = null;
            
        }
        
        public ObservableCollection<TocNode> Children { get; set; }

        public string Title { get; set; }    

        public string Url { get; set; }

        public string Id { get; set; }

        public bool HasChildren { get; set; }

    }
}
