// The host's part: sites the package with the IDE browser as a service, and invokes command 257.
using System;
using System.ComponentModel.Design;
using System.Windows;
using System.Windows.Controls;
using Microsoft.HelpViewerKeywordIndex;
using Microsoft.VisualStudio.Shell.Interop;

namespace Example
{
    class Program : IServiceProvider, IVsWebBrowsingService
    {
        [STAThread]
        static void Main()
        {
            Application app = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            HelpViewerKeywordIndexPackage package = new HelpViewerKeywordIndexPackage();
            package.SetSite(new Program());

            IMenuCommandService commands = (IMenuCommandService)package.GetService(typeof(IMenuCommandService));
            commands.GlobalInvoke(new CommandID(new Guid("366022bf-cc72-480c-a9da-41f7faa22262"), 257));
            app.Run();
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IVsWebBrowsingService) ? this : null;
        }

        // The IDE browser: shows the page in a window of its own.
        public int Navigate(string url, uint navigateFlags, out IVsWindowFrame frame)
        {
            new Window { Title = url, Content = new WebBrowser { Source = new Uri(url) } }.Show();
            frame = null;
            return 0;
        }
    }
}
