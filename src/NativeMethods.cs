using System.Diagnostics;

namespace Microsoft.HelpViewerKeywordIndex
{
    /// <summary>
    /// Session facts the help agent's URL carries.
    /// </summary>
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
