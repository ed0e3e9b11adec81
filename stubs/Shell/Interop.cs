// Stand-in for the IDE's interop interfaces that the project calls: a window frame and the IDE browser.
namespace Microsoft.VisualStudio.Shell.Interop
{
    public interface IVsWindowFrame
    {
        int Show();
    }

    public interface IVsWebBrowsingService
    {
        int Navigate(string url, uint navigateFlags, out IVsWindowFrame frame);
    }

    public enum __VSWBNAVIGATEFLAGS : uint
    {
        VSNWB_WebURLOnly = 0x400
    }
}
