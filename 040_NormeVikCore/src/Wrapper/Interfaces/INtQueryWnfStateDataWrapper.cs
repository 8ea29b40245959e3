using System;

namespace NormeVik.Core.Wrapper.Interfaces
{
    /// <summary>
    /// Mirrors the native ntdll signature one to one; pointers and buffer size pass through
    /// unchanged.
    /// </summary>
    public interface INtQueryWnfStateDataWrapper
    {
        /// <summary>
        /// Reads the current value of this WNF state name, and determines whether a subscriber has been updated
        /// since the last time the listener has called the function.
        /// </summary>
        /// <param name="pStateName">Makes pass in a WNF State</param>
        /// <param name="pTypeId">An optional pointer to a GUID that identifies the type of data that is expected to be associated with the WNF state
        /// name. If the true type of data does not match the expected type(as determined by   a preestablished contract), the
        /// data is erased(that is, the function succeeds, but the returned data buffer size is zero).</param>
        /// <param name="pExplicitScope">An unknown value for the moment, might be a guard.</param>
        /// <param name="nChangeStamp">A logical value that represents the state update state.This is the same value
        /// that was returned in the state change stamp parameter of an earlierNtUpdateWnfStateData function call for this WNF state name.
        /// This is  used for tracking updates to the state, as the only way to listen for state name updates. </param>
        /// <param name="pBuffer">The memory buffer to which the state data is returned. The size of the state data is arbitrary, but it cannot
        /// be greater than 4 KB. To check for changes in a state name with no data, this parameter must be NULL.</param>
        /// <param name="nBufferSize">The size, in bytes, of the memory buffer pointed to by the buffer parameter.
        /// If the state data is larger than the buffer, an error is returned. To check whether an update has occurred with no state data,
        /// this parameter must be zero..</param>
        /// Returns 0 case success
        /// Returns 0xC0000225 nothing found
        uint NtQueryWnfStateData(IntPtr pStateName, IntPtr pTypeId, IntPtr pExplicitScope, out uint nChangeStamp, out IntPtr pBuffer, ref uint nBufferSize);
    }
}
