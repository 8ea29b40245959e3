/*
 * Creates and owns a ProcessLauncher, wraps each launched Process in a ProcessWrapper, and
 * disposes the launcher when disposed itself. The session id lookup is static on ProcessLauncher
 * and does not touch the owned instance.
 */
using System;

using Evritra.VantageService.Utilities.ProcessUtil;

using NormeVik.Core.Wrapper.Interfaces;

namespace NormeVik.Core.Wrapper
{
    public class ProcessLauncherWrapper : IProcessLauncherWrapper, IDisposable
    {
        private readonly ProcessLauncher _processLauncher;
        private bool _disposed;

        public ProcessLauncherWrapper()
        {
            _processLauncher = new ProcessLauncher();
        }

        public uint GetLoggedInUserSessionId() => ProcessLauncher.GetLoggedInUserSessionId();

        public IProcessWrapper LaunchUserProcess(string appPath, string arguments, string workDir = null, bool visible = true, bool elevated = false)
        {
            var process = _processLauncher.LaunchUserProcess(appPath, arguments, workDir, visible, elevated);
            // A null launch result is passed through as null, so callers must check before waiting
            // on or disposing the process.
            return process == null ? null : new ProcessWrapper(process);
        }

        public IProcessWrapper LaunchUserProcessOnSession(string appPath, string arguments, uint sessionId, string workDir = null, bool visible = true, bool elevated = false)
        {
            var process = _processLauncher.LaunchUserProcessOnSession(appPath, arguments, sessionId, workDir, visible, elevated);
            return process == null ? null : new ProcessWrapper(process);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Repeated calls after the first do nothing. The launcher is released only when disposing
        /// is true, that is, through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    _processLauncher?.Dispose();
                }

                _disposed = true;
            }
        }
    }
}
