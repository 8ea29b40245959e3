/*
 * Starts processes in a user session, either the logged-in one or a given session ID; the launcher
 * and each returned process are disposable.
 */
using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IProcessLauncherWrapper: IDisposable
    {
        /// <summary>
        /// By default the window is visible, the process is not elevated, and workDir is null.
        /// </summary>
        IProcessWrapper LaunchUserProcess(string appPath, string arguments, string workDir = null,
            bool visible = true, bool elevated = false);
        IProcessWrapper LaunchUserProcessOnSession(string appPath, string arguments, uint sessionId,
            string workDir = null, bool visible = true, bool elevated = false);

        uint GetLoggedInUserSessionId();
    }
}
