/*
 * Wraps a native state-data query that returns a uint status; the buffer size goes in by ref and
 * may come back changed.
 */
using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface INtQueryWnfStateDataWrapper
    {
        uint NtQueryWnfStateData(
            IntPtr pStateName,
            IntPtr pTypeId,
            IntPtr pExplicitScope,
            out uint nChangeStamp,
            out IntPtr pBuffer,
            ref uint nBufferSize);       
    }
}
