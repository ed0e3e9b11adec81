// Stand-in for the IDE's menu command service: the package's commands, invoked by the host.
using System;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell
{
    public class OleMenuCommandService : MenuCommandService
    {
        public OleMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    }
}
