/*
 * Forwards status reads and writes to a native library, loading either its x86 or its x64 copy
 * depending on whether the current process is 64-bit. Each public method tests
 * Environment.Is64BitProcess and calls the extern bound to the matching folder. Both externs in a
 * pair bind the same entry point, so the two copies must export the same signature. The errorcode
 * and current arguments are passed by reference so the native side can write them back, and the
 * Int32 result is returned unchanged.
 */
using System;
using System.Runtime.InteropServices;

namespace GarneVel.Dependency.SuperResolution
{
    public class OneControlWrapper
    {
#pragma warning disable CA1401 // P/Invokes should not be visible
        /// <summary>
        /// The relative path is searched only in the assembly's directory, and the library is
        /// loaded on first call, so only the copy actually used must be present.
        /// </summary>
        [DllImport("x86/OneControlImpl.dll", EntryPoint = "SetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 SetSuperRStatus_x86(Int32 enable, ref Int32 errorcode, ref Int32 current);

        [DllImport("x86/OneControlImpl.dll", EntryPoint = "GetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 GetSuperRStatus_x86(ref Int32 errorcode, ref Int32 current);

        [DllImport("x64/OneControlImpl.dll", EntryPoint = "SetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 SetSuperRStatus_x64(Int32 enable, ref Int32 errorcode, ref Int32 current);

        [DllImport("x64/OneControlImpl.dll", EntryPoint = "GetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 GetSuperRStatus_x64(ref Int32 errorcode, ref Int32 current);
#pragma warning restore CA1401 // P/Invokes should not be visible

        public static Int32 GetSuperRStatus(ref Int32 errorcode, ref Int32 current)
        {
            // The choice follows the process, so a 32-bit process on a 64-bit OS loads the x86
            // copy.
            if (Environment.Is64BitProcess)
            {
                return GetSuperRStatus_x64(ref errorcode, ref current);
            }
            else
            {
                return GetSuperRStatus_x86(ref errorcode, ref current);
            }
        }
        /// <summary>
        /// The enable argument is handed to native code as given, with no conversion from a bool.
        /// </summary>
        public static Int32 SetSuperRStatus(Int32 enable, ref Int32 errorcode, ref Int32 current)
        {
            if (Environment.Is64BitProcess)
            {
                return SetSuperRStatus_x64(enable, ref errorcode, ref current);
            }
            else
            {
                return SetSuperRStatus_x86(enable, ref errorcode, ref current);
            }
        }
    }
}
