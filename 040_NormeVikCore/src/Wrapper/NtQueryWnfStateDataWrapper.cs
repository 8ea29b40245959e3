/*
 * Implements INtQueryWnfStateDataWrapper by forwarding to the ntdll NtQueryWnfStateData export
 * through P/Invoke. The method is implemented explicitly, so it can only be called through the
 * interface; the returned value is the raw status code.
 */
using System;
using System.Runtime.InteropServices;

using NormeVik.Core.Wrapper.Interfaces;

namespace NormeVik.Core.Wrapper
{
    public class NtQueryWnfStateDataWrapper : INtQueryWnfStateDataWrapper
    {
        /// <inheritdoc />
        uint INtQueryWnfStateDataWrapper.NtQueryWnfStateData(IntPtr pStateName, IntPtr pTypeId, IntPtr pExplicitScope, out uint nChangeStamp, out IntPtr pBuffer, ref uint nBufferSize)
            => NativeMethods.NtQueryWnfStateData(pStateName, pTypeId, pExplicitScope, out nChangeStamp, out pBuffer, ref nBufferSize);

        private static class NativeMethods
        {
            /// <summary>
            /// Limiting the search to System32 stops ntdll.dll from being resolved from the
            /// application directory or other search paths.
            /// </summary>
            [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
            [DllImport("ntdll.dll")]
            public static extern uint NtQueryWnfStateData(
                IntPtr pStateName,
                IntPtr pTypeId,
                IntPtr pExplicitScope,
                out uint nChangeStamp,
                out IntPtr pBuffer,
                ref uint nBufferSize);
        }
    }
}
