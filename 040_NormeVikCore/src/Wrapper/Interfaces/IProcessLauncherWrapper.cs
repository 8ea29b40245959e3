/*
 * Launches processes in a user session and reports the logged-in user's session id; the owner must
 * dispose it.
 */
using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IProcessLauncherWrapper : IDisposable
    {
        uint GetLoggedInUserSessionId();
        /// <summary>
        /// In ProcessLauncherWrapper, the result is null when no process was created.
        /// </summary>
        IProcessWrapper LaunchUserProcess(string appPath, string arguments, string workDir = null, bool visible = true, bool elevated = false);
        IProcessWrapper LaunchUserProcessOnSession(string appPath, string arguments, uint sessionId, string workDir = null, bool visible = true, bool elevated = false);
    }
}
