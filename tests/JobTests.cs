using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Net;
using System.Xml.XPath;
using Microsoft.HelpViewerKeywordIndex;
using Xunit;

namespace HelpViewerKeywordIndex.Tests
{
    /// <summary>
    /// The jobs of the package and its tool window, through the project's own code against the
    /// help agent stand-in.
    /// </summary>
    public class JobTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture agent;
        private readonly HelpApiShim api = new HelpApiShim();

        public JobTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        private string LastNavigated()
        {
            return agent.Navigated.Last();
        }

        private static string Fetch(string url)
        {
            using (WebClient client = new WebClient())
            {
                return client.DownloadString(url);
            }
        }

        [Fact]
        public void SitingThePackageRegistersTheToolWindowCommand()
        {
            IMenuCommandService commands = (IMenuCommandService)agent.Package.GetService(typeof(IMenuCommandService));
            MenuCommand command = commands.FindCommand(new CommandID(new Guid("366022bf-cc72-480c-a9da-41f7faa22262"), 257));

            Assert.NotNull(command);
            Assert.Contains(typeof(MenuCommand).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Select(field => field.GetValue(command) as EventHandler),
                handler => handler != null && handler.Method.Name == "ShowToolWindow");
            Assert.Single(System.Diagnostics.Process.GetProcessesByName("HelpLibAgent"));
        }

        [Fact]
        public void KeywordIndexListsKeywordsWithSubkeysIndented()
        {
            var index = api.GetKeywordItems("A");
            Assert.Equal(new[] { "arrays", "  jagged", "  multidimensional", "assemblies" }, index.Select(k => k.Name));
            Assert.Equal(new[] { "arrays", "arrays,jagged", "arrays,multidimensional", "assemblies" }, index.Select(k => k.Value));

            Assert.Equal(new[] { "String.Format", "strings" }, api.GetKeywordItems("str").Select(k => k.Name));
            Assert.Equal(new[] { "<< operator" }, api.GetKeywordItems("<<").Select(k => k.Name));
        }

        [Fact]
        public void KeywordTopicsComeBackForKeywordsAndSubkeys()
        {
            Func<string, string, string[]> topics = (prefix, name) =>
            {
                XPathNodeIterator itr = api.GetTopicXpathForKeyword(api.GetKeywordItems(prefix).Single(k => k.Name == name)).CreateNavigator().Select("/keywords/topic");
                return itr.Cast<XPathNavigator>().Select(t => t.GetAttribute("id", "") + "@" + t.GetAttribute("topicversion", "")).ToArray();
            };

            Assert.Equal(new[] { "assemblies@100" }, topics("assemblies", "assemblies"));
            Assert.Equal(new[] { "format-90@90", "format-100@100", "format-95@95" }, topics("String", "String.Format"));
            Assert.Equal(new[] { "arrays-multi@100" }, topics("arrays", "  multidimensional"));
            Assert.Equal(new[] { "shift-left@100" }, topics("<", "<< operator"));
            Assert.Null(api.GetTopicXpathForKeyword(null));
        }

        [Fact]
        public void TopicNavigationCarriesIdVersionAndEmbeddedFlag()
        {
            KwdItem topic = new KwdItem("", "format-95", "95", "en-US", true);
            api.NavigateTopic(topic, "IDE", true);
            string url = LastNavigated();
            Assert.Contains("method=page&id=format-95&", url);
            Assert.Contains("&topicversion=95&embedded=True", url);
            string page = Fetch(url);
            Assert.Contains("as in Silverlight", page);
            Assert.DoesNotContain("Contents", page);

            api.NavigateTopic(topic, "IDE", false);
            Assert.Contains("<h2>Contents</h2>", Fetch(LastNavigated()));

            int count = agent.Navigated.Count;
            api.NavigateTopic(topic, "", false);
            Assert.Equal(count, agent.Navigated.Count);
        }

        [Fact]
        public void FullTextSearchListsMatchingTopics()
        {
            api.NavigateSearchTerm("  jagged", "IDE");
            string url = LastNavigated();
            Assert.Contains("method=search&query=jagged&", url);
            string results = Fetch(url);
            Assert.Contains("Jagged Arrays", results);
            Assert.DoesNotContain("Assemblies", results);
        }

        [Fact]
        public void ContentsTreeLoadsChildrenWhenExpandedAndOpensPages()
        {
            RootNodeViewModel root = new RootNodeViewModel(api.GetRootTocNodes());
            Assert.Equal(new[] { "Arrays", "Assemblies", "Strings", "Operators" }, root.RootNodes.Select(n => n.Title));

            TocNodeViewModel arrays = root.RootNodes[0];
            arrays.IsExpanded = true;
            Assert.Equal(new[] { "Multidimensional Arrays", "Jagged Arrays" }, arrays.Children.Select(n => n.Title));

            TocNodeViewModel leaf = arrays.Children[0];
            leaf.IsExpanded = true;
            Assert.Empty(leaf.Children);
            Assert.Empty(root.RootNodes[1].Children);

            api.NavigateTopic(leaf, "IDE", true);
            Assert.Contains("method=page&id=arrays-multi.htm&embedded=True", LastNavigated());
            Assert.Contains("A multidimensional array has more than one rank.", Fetch(LastNavigated()));
        }

        [Fact]
        public void UnavailableAgentFailsWithWebExceptionAndANewShimFindsItRestarted()
        {
            agent.Stop();
            Assert.Throws<WebException>(() => api.GetKeywordItems("A"));

            agent.Start();
            new HelpApiShim().NavigateSearchTerm("arrays", "IDE");
            Assert.Contains("-" + agent.Agent.Id + "/ms.help?", LastNavigated());
            Assert.Contains("Arrays", Fetch(LastNavigated()));
            Assert.Equal(4, api.GetKeywordItems("A").Count);
        }
    }
}
