using System;
using System.Diagnostics;
using System.Linq;
using System.IO;
using System.Net;
using System.Xml.XPath;
using Microsoft.Win32;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace Microsoft.HelpViewerKeywordIndex
{
    // All VS-specific function code, try to  limit these function to this class so it can be moved around to make a VSF 
    // first.  This way the remaining code doesn't change.
    class HelpUtility
    {
        private HelpUtility()
        {
        }

        /// <summary>
        /// The caller owns the returned response stream.
        /// </summary>
        public static Stream GetHelpXmlAsStream(string helpUrl)
        {        
            // Create the web request  
            WebRequest request = WebRequest.Create(helpUrl);  
          
            // Get response stream   
            return request.GetResponse().GetResponseStream();
        }

        public static XPathDocument GetHelpXmlAsXPathDocument(string helpUrl)
        {
            return new XPathDocument(GetHelpXmlAsStream(helpUrl));
        
        }

        /// <summary>
        /// Shell execute opens the URL in the user's default browser.
        /// </summary>
        public static void LaunchBrowserHelp(string Url)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(Url);
            startInfo.UseShellExecute = true;
            System.Diagnostics.Process.Start(startInfo);
        }

        /// <summary>
        /// Does nothing when the IDE web browsing service is unavailable.
        /// </summary>
        public static void LaunchIDEBrowserHelp(string Url)
        {
            IVsWebBrowsingService webBrowsingService = Package.GetGlobalService(typeof(IVsWebBrowsingService)) as IVsWebBrowsingService;
            if (webBrowsingService != null)
            {
                IVsWindowFrame windowFrame;
                __VSWBNAVIGATEFLAGS navigationFlags = __VSWBNAVIGATEFLAGS.VSNWB_WebURLOnly;
                webBrowsingService.Navigate(Url, (uint)navigationFlags, out windowFrame);
            }
        }

        /// <summary>
        /// Get the location of the Help Agent by looking up it's save dlocation in the registry
        /// </summary>
        /// <returns>String pointing to the location on disk</returns>
        private static string getAgentLocation()
        {
            // The command value may carry quotes and arguments; they are stripped and the path cut
            // after ".exe", then lowercased.
            string loc = string.Empty;
            using (RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(@"MS-XHelp\shell\open\command", false))
            {
                loc = registryKey.GetValue(null).ToString().ToLower().Replace("\"", "");
                if (!loc.EndsWith("exe"))
                    loc = loc.Substring(0, loc.LastIndexOf(".exe") + 4);
            }

            return loc;
        }

        /// <summary>
        /// Search the currently running processes to see if the Help Agent is running.
        /// </summary>
        /// <param name="name">Search string for the Help Agent process</param>
        /// <returns>If found return true, otherwise false</returns>
        private static bool IsProcessOpen(string name)
        {
            // Substring match on process name, so any process whose name contains the text counts.
            bool found = false;
            foreach (System.Diagnostics.Process p in System.Diagnostics.Process.GetProcesses())
            {
                if (p.ProcessName.Contains(name))
                {
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Put this here so it's in one place for all calls, we don't always know if that agent is stilll running.
        /// </summary>
        public static void StartHelpAgent()
        {
            // Starts the agent only when no matching process runs; the Process object is disposed
            // but the agent keeps running.
            if (!IsProcessOpen("HelpLibAgent"))
            {
                using (System.Diagnostics.Process helpAgentProcess = new System.Diagnostics.Process())
                {
                    helpAgentProcess.EnableRaisingEvents = false;

                    // Locate help agent
                    helpAgentProcess.StartInfo.FileName = getAgentLocation();
                    helpAgentProcess.Start();
                }
            }
        }
    }
}
