using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.HelpViewerKeywordIndex;
using Microsoft.VisualStudio.Shell.Interop;

namespace HelpViewerKeywordIndex.Tests
{
    /// <summary>
    /// Starts the help agent stand-in as a process named HelpLibAgent, so that StartHelpAgent finds it running,
    /// and sites the package as the host does, with an IDE browser that records the URLs it is given.
    /// </summary>
    public class AgentFixture : IDisposable, IServiceProvider, IVsWebBrowsingService
    {
        public AgentFixture()
        {
            Start();
            Package = new HelpViewerKeywordIndexPackage();
            Package.SetSite(this);
        }

        public Process Agent { get; private set; }

        public HelpViewerKeywordIndexPackage Package { get; private set; }

        public List<string> Navigated { get; } = new List<string>();

        public void Start()
        {
            // Mono names a process after the runtime binary it runs in, so the agent runs in a
            // copy of the runtime named HelpLibAgent, the name the package looks for.
            string launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HelpLibAgent");
            if (!File.Exists(launcher))
                File.Copy("/usr/bin/mono", launcher);
            Agent = Process.Start(new ProcessStartInfo(launcher, "\"" + launcher + ".exe\"") { UseShellExecute = false, RedirectStandardOutput = true });
            if (Agent.StandardOutput.ReadLine() == null)
                throw new InvalidOperationException("the help agent stand-in did not start");
        }

        public void Stop()
        {
            Agent.Kill();
            Agent.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IVsWebBrowsingService) ? this : null;
        }

        public int Navigate(string url, uint navigateFlags, out IVsWindowFrame frame)
        {
            Navigated.Add(url);
            frame = null;
            return 0;
        }
    }
}
