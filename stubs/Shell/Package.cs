// Stand-in for the IDE's package base class. The host sites a package with SetSite, which makes
// the site the global service provider and runs Initialize.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IServiceProvider
    {
        private static IServiceProvider site;
        private OleMenuCommandService menuCommandService;
        private readonly Dictionary<string, ToolWindowPane> toolWindows = new Dictionary<string, ToolWindowPane>();

        public void SetSite(IServiceProvider site)
        {
            Package.site = site;
            Initialize();
        }

        protected virtual void Initialize()
        {
            menuCommandService = new OleMenuCommandService(this);
        }

        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IMenuCommandService) ? menuCommandService : GetGlobalService(serviceType);
        }

        public static object GetGlobalService(Type serviceType)
        {
            return site == null ? null : site.GetService(serviceType);
        }

        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            string key = toolWindowType.FullName + "#" + id;
            ToolWindowPane pane;
            if (!toolWindows.TryGetValue(key, out pane) && create)
            {
                // Here the pane is created directly and wrapped in a WPF window frame; the IDE's
                // Package creates tool windows through the shell instead.
                pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
                pane.Frame = new WindowFrame(pane);
                toolWindows.Add(key, pane);
            }
            return pane;
        }
    }
}
