/*
 * Wraps a two-function native status API in the same way, choosing the x86 or x64 library copy by
 * process bitness. Unlike the OneControl wrapper, these calls report only an errorcode through a
 * by-reference argument and return no separate current value. The native Int32 result is passed
 * straight back to the caller. No state is kept between calls.
 */
using System;
using System.Runtime.InteropServices;


namespace GarneVel.Dependency
{
    public class SuperResolutionWrapper
    {
#pragma warning disable CA1401 // P/Invokes should not be visible
        /// <summary>
        /// Cdecl must match how the native functions are exported, or the stack is left unbalanced
        /// after each call. The library is found only in the assembly directory.
        /// </summary>
        [DllImport("x86/IntelSRAPI.dll", EntryPoint = "SetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 SetSuperRStatus_x86(Int32 enable, ref Int32 errorcode);

        [DllImport("x86/IntelSRAPI.dll", EntryPoint = "GetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 GetSuperRStatus_x86(ref Int32 errorcode);

        [DllImport("x64/IntelSRAPI.dll", EntryPoint = "SetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 SetSuperRStatus_x64(Int32 enable, ref Int32 errorcode);

        [DllImport("x64/IntelSRAPI.dll", EntryPoint = "GetSuperRStatus", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        static extern Int32 GetSuperRStatus_x64(ref Int32 errorcode);
#pragma warning restore CA1401 // P/Invokes should not be visible

        public static Int32 GetSuperRStatus(ref Int32 errorcode)
        {
            // The copy is chosen by process bitness, so the loaded library always matches the
            // process.
            if (Environment.Is64BitProcess)
            {
                return GetSuperRStatus_x64(ref errorcode);
            }
            else
            {
                return GetSuperRStatus_x86(ref errorcode);
            }
        }
        /// <summary>
        /// The matching copy is chosen per call, so a 32-bit process never tries to load the 64-bit
        /// library.
        /// </summary>
        public static Int32 SetSuperRStatus(Int32 enable, ref Int32 errorcode)
        {
            if (Environment.Is64BitProcess)
            {
                return SetSuperRStatus_x64(enable, ref errorcode);
            }
            else
            {
                return SetSuperRStatus_x86(enable, ref errorcode);
            }
        }
    }
}
