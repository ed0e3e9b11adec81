using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

namespace Microsoft.HelpViewerKeywordIndex
{
    // the tool window
    [ProvideToolWindow(typeof(KeywordIndexToolWindow))]

    // This attribute tells the registration utility (regpkg.exe) that this class needs
    // to be registered as package.
	[PackageRegistration(UseManagedResourcesOnly = true)]
    // This attribute is needed to let the shell know that this package exposes 
    // some menus.
		[ProvideMenuResource("Menus.ctmenu", 1)]
	[Guid(GuidList.guidHelpViewerKeywordIndexPkgString)]
	
	[InstalledProductRegistration("#110", "#112", "1.0", IconResourceID = 400)]
    public sealed class HelpViewerKeywordIndexPackage : Package
	{
		
		public HelpViewerKeywordIndexPackage()
		{

		}
		
		/// <summary>
		/// Instance 0 is created if absent; a missing frame is reported as not supported.
		/// </summary>
		private void ShowToolWindow(object sender, EventArgs e)
		{
			// Instantiate your user control and host it in a VS window
		    ToolWindowPane window = this.FindToolWindow(typeof(KeywordIndexToolWindow), 0, true);
		    if ((null == window) || (null == window.Frame))
		    {
		        throw new NotSupportedException(Resources.CanNotCreateWindow);
		    }
		    IVsWindowFrame windowFrame = (IVsWindowFrame)window.Frame;
		    ErrorHandler.ThrowOnFailure(windowFrame.Show());
		}

		 

        protected override void Initialize()
		{
            Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this.ToString()));
			base.Initialize();

            // Starting the agent early lets the first tool-window queries find it running.
            HelpUtility.StartHelpAgent();

			// Add our command handlers for menu (commands must exist in the .vsct file)
			OleMenuCommandService mcs = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			if (null != mcs)
			{
                // 257 must match the tool window command ID in the .vsct file.
                CommandID toolwndCommandID = new CommandID(GuidList.guidHelpViewerKeywordIndexCmdSet, 257);
                MenuCommand menuToolWin = new MenuCommand(new EventHandler(ShowToolWindow), toolwndCommandID);
				mcs.AddCommand( menuToolWin );
			}
		}
	}
}
