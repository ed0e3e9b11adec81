// Stand-in for the IDE's package base class. The host sites a package with SetSite, which makes
// the site the global service provider and runs Initialize.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell
{
    public abstract class Package : IServiceProvider
    {
        private static IServiceProvider globalProvider;
        private IServiceProvider site;
        private OleMenuCommandService menuCommandService;
        private readonly Dictionary<Tuple<Type, int>, ToolWindowPane> toolWindows = new Dictionary<Tuple<Type, int>, ToolWindowPane>();

        public void SetSite(IServiceProvider site)
        {
            this.site = site;
            globalProvider = site;
            Initialize();
        }

        protected virtual void Initialize()
        {
            menuCommandService = new OleMenuCommandService(this);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(IMenuCommandService))
                return menuCommandService;
            return site == null ? null : site.GetService(serviceType);
        }

        public static object GetGlobalService(Type serviceType)
        {
            return globalProvider == null ? null : globalProvider.GetService(serviceType);
        }

        public ToolWindowPane FindToolWindow(Type toolWindowType, int id, bool create)
        {
            Tuple<Type, int> key = Tuple.Create(toolWindowType, id);
            ToolWindowPane pane;
            if (!toolWindows.TryGetValue(key, out pane) && create)
            {
                pane = (ToolWindowPane)Activator.CreateInstance(toolWindowType);
                pane.Frame = new WindowFrame(pane);
                toolWindows.Add(key, pane);
            }
            return pane;
        }
    }
}
