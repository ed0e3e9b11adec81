// Stand-in for the IDE's registration attributes; the stand-in host reads none of them.
using System;

namespace Microsoft.VisualStudio.Shell
{
    public sealed class ProvideToolWindowAttribute : Attribute
    {
        /// <summary>
        /// The type is discarded here; the IDE's attribute keeps it as its ToolType property.
        /// </summary>
        public ProvideToolWindowAttribute(Type toolType)
        {
        }
    }

    public sealed class PackageRegistrationAttribute : Attribute
    {
        public bool UseManagedResourcesOnly { get; set; }
    }

    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }

    public sealed class InstalledProductRegistrationAttribute : Attribute
    {
        public InstalledProductRegistrationAttribute(string productName, string productDetails, string productId)
        {
        }

        public int IconResourceID { get; set; }
    }
}
