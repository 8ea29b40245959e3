/*
 * Reports whether the machine's native processor is ARM64 by asking Windows for the native machine
 * type of the current process, which holds even when the process itself runs under emulation.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RenveVel.Services
{
    public static class ArchitectureInfo
    {
        // IMAGE_FILE_HEADER.Machine
        // https://learn.microsoft.com/en-us/windows/win32/debug/pe-format#machine-types
        private const int ImageFileMachineArm64 = 0xaa64; // 43620

        // https://learn.microsoft.com/en-us/windows/win32/api/processthreadsapi/nf-processthreadsapi-iswow64process2
        [DllImport("kernel32.dll", SetLastError = true), DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        private static extern bool IsWow64Process2(System.IntPtr process, out ushort processMachine, out ushort nativeMachine);

        public static bool IsArm64()
        {
            using (var process = Process.GetCurrentProcess())
            {
                // Only the native machine value is used; the call's return value and the process
                // machine are discarded.
                IsWow64Process2(process.Handle, out _, out var nativeMachine);

                return nativeMachine == ImageFileMachineArm64;
            }
        }
    }
}
