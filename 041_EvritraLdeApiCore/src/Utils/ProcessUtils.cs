using System;

namespace Evritra.LdeApi.Core.Utils
{
    public static class ProcessUtils
    {
        /// <summary>
        /// Gets the PID of the parent process.
        /// Throws an exception if there is an unexpected error.
        /// </summary>
        /// <returns>The PID of the parent process.</returns>
        public static int GetParentProcessPID()
        {
            // Any failure is rethrown as a plain Exception with the original kept as
            // InnerException.
            try
            {
                return VantageService.Utilities.ProcessUtil.ProcessHelper.GetParentProcessId(System.Diagnostics.Process.GetCurrentProcess().Id);
            }
            catch (Exception ex)
            {
                throw new Exception($"Unexpected error finding the parent process: {ex.Message}.", ex);
            }
        }
    }
}
