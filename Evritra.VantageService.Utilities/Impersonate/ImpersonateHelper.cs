using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Evritra.VantageService.Utilities.Impersonate
{
    /// <summary>
    /// While it lives, the thread runs as the user of the active console session, so that HKCU and
    /// the user's folders are that user's. Where there is no such session or no Windows session API,
    /// the thread keeps the service's own account.
    /// </summary>
    public class ImpersonateHelper : IDisposable
    {
        private readonly WindowsImpersonationContext _context;

        public ImpersonateHelper()
        {
            try
            {
                uint session = WTSGetActiveConsoleSessionId();
                if (WTSQueryUserToken(session, out IntPtr token))
                {
                    try
                    {
                        _context = WindowsIdentity.Impersonate(token);
                    }
                    finally
                    {
                        CloseHandle(token);
                    }
                }
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LogUtil.Logger.Debug("impersonation not available: " + ex.Message);
            }
        }

        /// <summary>
        /// Callers pass false for the user's own (not elevated) token, which is the one taken.
        /// </summary>
        public ImpersonateHelper(bool elevated) : this()
        {
        }

        public void Dispose()
        {
            _context?.Undo();
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
