/*
 * Drives the package's keyword index, contents tree and navigation against a separately started
 * HelpLibAgent process. AgentFixture launches that process and is also the site, whose IDE browser
 * records navigated URLs instead of opening them. xUnit makes one fixture for the class, so every
 * test shares the agent, the sited package and the Navigated list. Tests read Navigated.Last()
 * right after the call under test and fetch that URL to check the page the agent serves. The last
 * test kills and restarts the agent, which replaces the shared Process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.ComponentModel.Design;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.XPath;
using Microsoft.HelpViewerKeywordIndex;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

namespace HelpViewerKeywordIndex.Tests
{
    /// <summary>
    /// The jobs, through the project's own code, against the help agent stand-in.
    /// </summary>
    public class JobTests : IClassFixture<AgentFixture>
    {
        private readonly AgentFixture agent;
        /// <summary>
        /// xUnit builds a new JobTests for each test, so each test gets its own shim while the
        /// agent stays shared.
        /// </summary>
        private readonly HelpApiShim api = new HelpApiShim();

        public JobTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// Checks what the agent actually serves for the last navigation, not just the URL that was
        /// sent.
        /// </summary>
        private string FetchLastNavigated()
        {
            return new WebClient().DownloadString(agent.Navigated.Last());
        }

        [Fact]
        public void SitingThePackageRegistersTheToolWindowCommand()
        {
            // The command is found by its id, then identified by its handler: a non-public
            // EventHandler field of MenuCommand, read by reflection, must point at a method named
            // ShowToolWindow.
            IMenuCommandService commands = (IMenuCommandService)agent.Package.GetService(typeof(IMenuCommandService));
            MenuCommand command = commands.FindCommand(new CommandID(new Guid("366022bf-cc72-480c-a9da-41f7faa22262"), 257));

            Assert.Contains(typeof(MenuCommand).GetFields(BindingFlags.Instance | BindingFlags.NonPublic),
                field => (field.GetValue(command) as EventHandler)?.Method.Name == "ShowToolWindow");
            // Exactly one process named HelpLibAgent must be running, which is why Start runs the
            // agent under a launcher copied to that name.
            Assert.Single(Process.GetProcessesByName("HelpLibAgent"));
        }

        [Fact]
        public void KeywordIndexListsKeywordsWithSubkeysIndented()
        {
            // Subkeys follow their keyword, indented by two spaces. The agent matches prefixes
            // regardless of case and orders them the same way: for "str", "STRING.FORMAT" sorts
            // before "STRINGS" because '.' comes before 'S'.
            Assert.Equal(new[] { "arrays", "  jagged", "  multidimensional", "assemblies" }, api.GetKeywordItems("A").Select(k => k.Name));
            Assert.Equal(new[] { "String.Format", "strings" }, api.GetKeywordItems("str").Select(k => k.Name));
        }

        [Fact]
        public void KeywordTopicsComeBackForKeywordsAndSubkeys()
        {
            // Gives "id@topicversion" for each topic returned for a listed keyword item, which is
            // picked by its displayed name, including any indentation.
            Func<string, string, string> topics = (prefix, name) => string.Join(" ",
                api.GetTopicXpathForKeyword(api.GetKeywordItems(prefix).Single(k => k.Name == name)).CreateNavigator().Select("/keywords/topic")
                    .Cast<XPathNavigator>().Select(t => t.GetAttribute("id", "") + "@" + t.GetAttribute("topicversion", "")));

            // The agent keeps the topics in document order and does not sort them by version.
            Assert.Equal("format-90@90 format-100@100 format-95@95", topics("String", "String.Format"));
            Assert.Equal("arrays-multi@100", topics("arrays", "  multidimensional"));
            // A keyword with characters that URL and XML encoding change must still find its
            // topic.
            Assert.Equal("shift-left@100", topics("<", "<< operator"));
            // A null keyword item gives null rather than an exception.
            Assert.Null(api.GetTopicXpathForKeyword(null));
        }

        [Fact]
        public void TopicNavigationCarriesIdVersionAndEmbeddedFlag()
        {
            KwdItem topic = new KwdItem("", "format-95", "95", "en-US", true);
            api.NavigateTopic(topic, "IDE", true);
            Assert.Contains("method=page&id=format-95&", agent.Navigated.Last());
            Assert.Contains("&topicversion=95&embedded=True", agent.Navigated.Last());
            // With embedded=True the agent leaves out its Contents section, so that word must not
            // appear on the page.
            Assert.DoesNotContain("Contents", FetchLastNavigated());

            api.NavigateTopic(topic, "IDE", false);
            // Without the embedded flag, the Contents section follows the topic text directly.
            Assert.Contains("as in Silverlight.</p><h2>Contents</h2>", FetchLastNavigated());

            // With an empty string in place of "IDE", nothing reaches the IDE browser, so the
            // count stays the same.
            int count = agent.Navigated.Count;
            api.NavigateTopic(topic, "", false);
            Assert.Equal(count, agent.Navigated.Count);
        }

        [Fact]
        public void FullTextSearchListsMatchingTopics()
        {
            // The indentation of a subkey name is dropped before the term is sent, as the query
            // shows.
            api.NavigateSearchTerm("  jagged", "IDE");
            Assert.Contains("method=search&query=jagged&", agent.Navigated.Last());
            string results = FetchLastNavigated();
            Assert.Contains("Jagged Arrays", results);
            // The search looks at titles and text only, so a topic without "jagged" in either one
            // is left out.
            Assert.DoesNotContain("Assemblies", results);
        }

        [Fact]
        public void ContentsTreeLoadsChildrenWhenExpandedAndOpensPages()
        {
            RootNodeViewModel root = new RootNodeViewModel(api.GetRootTocNodes());
            Assert.Equal(new[] { "Arrays", "Assemblies", "Strings", "<< Operator" }, root.RootNodes.Select(n => n.Title));

            TocNodeViewModel arrays = root.RootNodes[0];
            // Expanding replaces the null placeholder with the children fetched from the agent.
            arrays.IsExpanded = true;
            Assert.Equal(new[] { "Multidimensional Arrays", "Jagged Arrays" }, arrays.Children.Select(n => n.Title));

            // A leaf gets no placeholder, so its Children list is empty even without expanding it.
            Assert.Empty(arrays.Children[0].Children);

            api.NavigateTopic(arrays.Children[0], "IDE", true);
            // For a contents node, the node's url goes out as the id parameter; the agent's page
            // method accepts either a topic id or a url.
            Assert.Contains("method=page&id=arrays-multi.htm&embedded=True", agent.Navigated.Last());
            Assert.Contains("A multidimensional array has more than one rank.", FetchLastNavigated());
        }

        [Fact]
        public void UnavailableAgentFailsWithWebExceptionAndANewShimFindsItRestarted()
        {
            // Killing the shared agent makes the next request from this shim fail with
            // WebException.
            agent.Dispose();
            Assert.Throws<WebException>(() => api.GetKeywordItems("A"));

            agent.Start();
            new HelpApiShim().NavigateSearchTerm("arrays", "IDE");
            // The restarted agent has a new process id, and a freshly built shim puts that id in
            // its URL, as the "-PID" part shows.
            Assert.Contains("-" + agent.Agent.Id + "/ms.help?", agent.Navigated.Last());
            Assert.Contains("Arrays", FetchLastNavigated());
        }
    }

    /// <summary>
    /// Runs the help agent stand-in and sites the package; the IDE browser records its URLs.
    /// </summary>
    public class AgentFixture : IDisposable, IServiceProvider, IVsWebBrowsingService
    {
        public AgentFixture()
        {
            Start();
            Package = new HelpViewerKeywordIndexPackage();
            // Siting makes this fixture the global service provider, so the package reaches its
            // IVsWebBrowsingService.
            Package.SetSite(this);
        }

        public Process Agent { get; private set; }

        public HelpViewerKeywordIndexPackage Package { get; private set; }

        /// <summary>
        /// Holds every URL passed to Navigate, in call order.
        /// </summary>
        public List<string> Navigated { get; } = new List<string>();

        public void Start()
        {
            // Mono names a process after its runtime binary: the agent runs in a copy named HelpLibAgent.
            string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpLibAgent");
            // The copy is made once and reused by later starts, including the restart in the last
            // test.
            if (!File.Exists(launcher))
                File.Copy("/usr/bin/mono", launcher);
            // The launcher gets the agent's .exe path beside it as its argument, and its output is
            // redirected so the first line can be awaited.
            Agent = Process.Start(new ProcessStartInfo(launcher, "\"" + launcher + ".exe\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // The agent prints its listening line only after the listener has started, so reading
            // one line waits until requests can be served. Null means the process ended before
            // that.
            if (Agent.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("the help agent stand-in did not start");
        }

        public void Dispose()
        {
            // The last test also calls this before Start replaces Agent; xUnit calls it again once
            // the class's tests are done.
            Agent.Kill();
            Agent.WaitForExit();
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IVsWebBrowsingService) ? this : null;
        }

        /// <summary>
        /// Reports success with no frame, so no window ever opens during the tests.
        /// </summary>
        public int Navigate(string url, uint navigateFlags, out IVsWindowFrame frame)
        {
            Navigated.Add(url);
            frame = null;
            return 0;
        }
    }
}
