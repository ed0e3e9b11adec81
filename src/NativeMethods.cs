using System.Diagnostics;

namespace Microsoft.HelpViewerKeywordIndex
{
    static class NativeMethods
    {
        /// <summary>
        /// The session id of the current process, the number before "-PID" in the agent's URL.
        /// </summary>
        public static int GetSessionNumber()
        {
            return Process.GetCurrentProcess().SessionId;
        }
    }
}
