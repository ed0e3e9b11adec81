/*
 * Holds the GUID strings that identify the package and its command set; the command-set string is
 * parsed once into a Guid for registering the menu command.
 */
using System;

namespace Microsoft.HelpViewerKeywordIndex
{
	static class GuidList
	{
		public const string guidHelpViewerKeywordIndexPkgString = "da8c01c2-6817-4225-b06f-791efaf10427";
		public const string guidHelpViewerKeywordIndexCmdSetString = "366022bf-cc72-480c-a9da-41f7faa22262";
		public const string guidToolWindowPersistanceString = "9e87af16-9e44-461a-986b-a68e079b2d39";

		public static readonly Guid guidHelpViewerKeywordIndexCmdSet = new Guid(guidHelpViewerKeywordIndexCmdSetString);
    };
}
