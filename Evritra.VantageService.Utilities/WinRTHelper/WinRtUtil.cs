using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Evritra.VantageService.Utilities.WinRTHelper
{
    /// <summary>
    /// Facts of Windows app packages about processes, through kernel32's package functions; off
    /// Windows no process belongs to a package.
    /// </summary>
    public static class WinRtUtil
    {
        private const int ErrorInsufficientBuffer = 122;
        private const uint ProcessQueryLimitedInformation = 0x1000;

        /// <summary>
        /// The package family name of the process, or null when it runs from no package.
        /// </summary>
        public static string GetPackageFamilyName(uint pid)
        {
            IntPtr process = IntPtr.Zero;
            try
            {
                process = OpenProcess(ProcessQueryLimitedInformation, false, pid);
                if (process == IntPtr.Zero)
                {
                    return null;
                }
                uint length = 0;
                if (GetPackageFamilyName(process, ref length, null) != ErrorInsufficientBuffer)
                {
                    return null;
                }
                var name = new StringBuilder((int)length);
                return GetPackageFamilyName(process, ref length, name) == 0 ? name.ToString() : null;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                return null;
            }
            finally
            {
                if (process != IntPtr.Zero)
                {
                    CloseHandle(process);
                }
            }
        }

        /// <summary>
        /// Whether this process runs in an app container (from a package with package identity).
        /// </summary>
        public static bool IsInAppContainer => GetPackageFamilyName((uint)System.Diagnostics.Process.GetCurrentProcess().Id) != null;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inheritHandle, uint processId);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetPackageFamilyName(IntPtr process, ref uint length, StringBuilder name);
    }
}
