// Stand-in for the IDE's ErrorHandler: turns a failed HRESULT into an exception.
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio
{
    public static class ErrorHandler
    {
        public static int ThrowOnFailure(int hr)
        {
            if (hr < 0)
                Marshal.ThrowExceptionForHR(hr);
            return hr;
        }
    }
}
