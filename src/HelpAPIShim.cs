using System;
using System.Collections.Generic;
using System.Globalization;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using System.Web;

namespace Microsoft.HelpViewerKeywordIndex
{
    public class HelpApiShim
    {
        /// <summary>
        /// Local help agent endpoint; the session segment is appended per instance.
        /// </summary>
        private const string baseOfflineUrl = "http://127.0.0.1:47873/help/";
        /// <summary>
        /// Static, so constructing a new shim changes the URL used by every instance.
        /// </summary>
        private static string _baseOfflineUrlSession;
        private static string _locale;

        /// <summary>
        /// Constructor where we initialize the URL session
        /// </summary>
        public HelpApiShim()
        {
            _baseOfflineUrlSession = GetBaseHelpUrl();

            // Fill in what we need as options in our calls
            _locale = CultureInfo.CurrentUICulture.ToString();
        }

        /// <summary>
        /// Method to pull back information about the Help Agent
        /// </summary>
        /// <returns>Base URL of the help agent session</returns>
        private static string GetBaseHelpUrl()
        {
            // Start the agent, we need the port info to build the strings
            HelpUtility.StartHelpAgent();

            // Throws IndexOutOfRangeException if no agent process is found after starting it.
            Process[] helpAgentProcesses = Process.GetProcessesByName("helplibagent");

            // ensure we get the correct PID
            string helpAgentPID = helpAgentProcesses[0].Id.ToString();

            // Example: session 1 and PID 4321 give ".../help/1-4321/ms.help?".
            _baseOfflineUrlSession = baseOfflineUrl + NativeMethods.GetSessionNumber().ToString() + "-" + helpAgentPID + "/ms.help?";
            return _baseOfflineUrlSession;
        }


        /// <summary>
        /// Generate an empty item than has an ID of -1, which needs to be added to the base url
        /// when calling back to the agent
        /// </summary>
        /// <returns>TocNodeViewModelItems with a single Item being the ROOT</returns>
        public ObservableCollection<TocNode> GetRootTocNodes()
        {
            // Id "-1" asks the agent for the top-level children.
            TocNode root = new TocNode("", "", "-1", true);

            return GetTocNodes(root);
        }

        /// <summary>
        /// Grab items for a the node and it's children
        /// </summary>
        /// <param name="tocNode">The parent node</param>
        /// <returns>List of TocNodes which can be displayed in a treeview</returns>
        public ObservableCollection<TocNode> GetTocNodes(TocNode tocNode)
        {          
            ObservableCollection<TocNode> nodes = new ObservableCollection<TocNode>();

            if (tocNode == null)
                return nodes;

            string childrenUrl = buildHelpUrl("children", tocNode.Id, "VS", "100", "xml", "");

            // Loop over children of the toc node, adding them to the tree if they have child nodes 
            XPathDocument helpXPathDoc = HelpUtility.GetHelpXmlAsXPathDocument(childrenUrl);
            XPathNavigator helpNav = helpXPathDoc.CreateNavigator();

            helpNav.MoveToRoot();
            // The first child is the document element; its children are the topic entries walked
            // below.
            if (helpNav.MoveToFirstChild())
            {
                helpNav.MoveToFirstChild();
                do
                {
                    TocNode node = new TocNode();
                    node.Id = helpNav.GetAttribute("id", helpNav.NamespaceURI);
                    helpNav.MoveToFirstChild();

                    do
                    {
                        switch (helpNav.Name)
                        {
                            case "title":
                                node.Title = helpNav.Value;
                                break;
                            case "url":
                                node.Url = helpNav.Value;
                                break;
                        }

                    } while (helpNav.MoveToNext());

                    // Can't be lazy anymore with the Tree, now populating it can take a full 5 seconds
                    node.HasChildren = nodeHasChildren(node);
                    
                    nodes.Add(node);

                    helpNav.MoveToParent();
                } while (helpNav.MoveToNext());
            }
            return nodes;
        }

        /// <summary>
        /// Method to check and see if the node has child nodes, since we are using the tree, we need to know if the node
        /// will expand.
        /// </summary>
        /// <param name="node">Node to check</param>
        /// <returns>If kids, return true, otherwise false</returns>
        private static bool nodeHasChildren(TocNode node)
        {

            string newUrl = buildHelpUrl("children", node.Id, "VS", "100", "xml", "");

            // Make a xpath document for it
            XPathDocument helpXPathDoc = HelpUtility.GetHelpXmlAsXPathDocument(newUrl);
            XPathNavigator helpNav = helpXPathDoc.CreateNavigator();


            // True when the child query returns at least one topic element.
            if (helpNav.Select("/children/topic").Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Grab a list of keywords and their displays names
        /// </summary>
        /// <param name="keyword">Base keyword to start with</param>
        /// <returns>Keyword item list that can be displayed in stock controls.  Those keywords that have children
        /// have display names that can be displayed</returns>
        public ObservableCollection<KwdItem> GetKeywordItems(string keyword)
        {
            ObservableCollection<KwdItem> items = new ObservableCollection<KwdItem>();

            // Preprocess the keyword to flip over any greater/less than characters.  This will ensure the help call will not fail
            if (keyword.Contains("<"))
                keyword = HttpUtility.UrlEncode(keyword);
            
            // Build new URL
            string url = buildHelpUrl("keywords", HttpUtility.UrlEncode(keyword), "VS", "100", "xml", "&pageSize=100000&pagenumber=1");

            // Get the xml stream from help
            Stream stream = HelpUtility.GetHelpXmlAsStream(url);

            // if no items are found, return an empty list
            if (stream == null)
                return items;
            
            XmlTextReader xmlReader = new XmlTextReader(stream);

            string kwdId = "";
            while (xmlReader.Read())
            {
                XmlNodeType nType = xmlReader.NodeType;
                
                // if node type is an element
                if (nType == XmlNodeType.Element)
                {
                    switch (xmlReader.Name)
                    {
                        case "keyword":

                            // Subkeys that follow use this id as their prefix until the next
                            // keyword.
                            kwdId = xmlReader.GetAttribute("value");
                            string name = HttpUtility.UrlDecode(kwdId);
                            items.Add(new KwdItem(name, kwdId));
                            break;
                        case "subkey":

                            string fullName = xmlReader.GetAttribute("display");
                            // Subkeys are indented two spaces; GetTopicXpathForKeyword trims
                            // leading space before encoding.
                            items.Add(new KwdItem("  " + HttpUtility.UrlDecode(fullName), kwdId + "," + fullName));
                            break;
                    }  // Item attributes switch statement
                }      // If we are at an element node
            }          // End of while reader statement
            xmlReader.Close();

            return items;
        }

        /// <summary>
        /// Use the topic in the KwdItem to build out a new URL, pop up the viewer and navigate to it.
        /// </summary>
        /// <param name="topic">The KwdItem object to get the ID from</param>
        public void NavigateTopic(KwdItem topic, string browser, bool embedToc)
        {
            // "#" is escaped first because EscapeUriString leaves it, which would start a
            // fragment.
            string url = buildHelpUrl("page", Uri.EscapeUriString(topic.Id.Replace("#", "%23")), "VS", "100", "html", "&topicversion=" + topic.Version + "&embedded=" + embedToc);
            if (url != null)
                launchHelp(url, browser);
        }

        /// <summary>
        /// Overload navigation method for toc tree
        /// </summary>
        /// <param name="toc">TocNodeViewModel to navigate to</param>
        public void NavigateTopic(TocNodeViewModel toc, string browser, bool embedToc)
        {
            if (toc != null)
            {
                // Toc URLs are appended unescaped, and locale is not sent here.
                launchHelp(_baseOfflineUrlSession
                            + "method=page&id="
                            + toc.Url
                            + "&embedded="
                            + embedToc
                            +	"&product=VS&productversion=100", browser);
            }
        }


        /// <summary>
        /// External call to get back topics that are of the KwdItem passed in.  Current UI only allows for 
        /// selection of one at a time, but the agent will give back an IXPathNavigable with all options found.
        /// We can enhance this method to work on a selection list of KwdItems
        /// </summary>
        /// <param name="kwd">KwdItem to test</param>
        /// <returns>IXPathNavigable, or null</returns>
        public IXPathNavigable GetTopicXpathForKeyword(KwdItem kwd)
        {
            if (kwd == null)
                return null;

            string encodedKeyword = HttpUtility.UrlEncode(kwd.Value.TrimStart());
            string helpCall = buildHelpUrl("keywords", encodedKeyword, "VS", "100", "xml", "&category=topic");

            return HelpUtility.GetHelpXmlAsXPathDocument(helpCall);
        }

        /// <summary>
        /// External call to navigate to a keyword search item
        /// </summary>
        /// <param name="searchTerm"></param>
        public void NavigateSearchTerm(string searchTerm, string browser)
        {
            string newURL = createSearchItemUrl(searchTerm);
            if (newURL != null)
                launchHelp(newURL, browser);
        }

        /// <summary>
        /// Function to build help url from the possible options.
        /// </summary>
        /// <param name="method">Help API method to call</param>
        /// <param name="query">search query to send to the help system</param>
        /// <param name="product">Product to say we are requesting help for</param>
        /// <param name="version">Version this request is coming from</param>
        /// <param name="returnFormat">Return format of the data, xml, html</param>
        /// <param name="otherParams">Any other parameters that may be pased in url.  Need to include & char to work</param>
        private static string buildHelpUrl(string method, string query, string product, string version, string returnFormat, string otherParams = "") 
        {
            // otherParams must start with "&"; method decides "&id=" or "&query=".
            return _baseOfflineUrlSession +
                    "method=" + method +
                    getQueryName(method) + query +
                    "&product=" + product +
                    "&productversion=" + version +
                    "&locale=" + _locale +
                    "&format=" + returnFormat + otherParams;
        }

        /// <summary>
        /// Sink to launch the help either in a browser or in the IDE
        /// </summary>
        /// <param name="url">Url to construct the the node selected</param>
        /// <param name="browser">String of which browser to use</param>
        private static void launchHelp(string url, string browser)
        {
            // Any browser value other than "IDE" or "default" opens nothing.
            switch (browser)
            {
                case "IDE":
                    HelpUtility.LaunchIDEBrowserHelp(url);
                    break;

                case "default":
                    HelpUtility.LaunchBrowserHelp(url);
                    break;
            }
        }


        /// <summary>
        /// External sink to build a search string for a KwdItem
        /// </summary>
        /// <param name="searchTerm">Item to search on</param>
        /// <returns>Search URL for the agent</returns>
        private string createSearchItemUrl(string searchTerm)
        {
            return buildHelpUrl("search", HttpUtility.UrlEncode(searchTerm.TrimStart()), "VS", "100", "html", "");
        }
       
        /// <summary>
        /// Function to map the help api type to the xpath structure
        /// </summary>
        /// <param name="method">API methods, page, children, keywords, search</param>
        /// <returns>Appropriate node name based on the method</returns>
        private static string getQueryName(string method)
        {
            string strReturn = "";

            switch (method)
            {
                case "page":
                    strReturn = "&id=";
                    break;
                case "children":
                    strReturn = "&id=";
                    break;
                default:
                    strReturn = "&query=";
                    break;
            }

            return strReturn;
        }
    }
}
