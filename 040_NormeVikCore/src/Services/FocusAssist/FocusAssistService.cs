using System;
using System.Runtime.InteropServices;
using NormeVik.Core.Factories;
using NormeVik.Core.Models.FocusAssist;
using NormeVik.Core.Wrapper;
using NormeVik.Core.Wrapper.Interfaces;

namespace NormeVik.Core.Services.FocusAssist
{
    /// <summary>
    /// Reads the Focus Assist (Do Not Disturb) profile from the shell's WNF state, and the Windows 11
    /// focus session from the shell's focus session manager.
    /// </summary>
    public class FocusAssistService : IFocusAssistService
    {
        public enum FocusAssistState
        {
            NotSupported = -2,
            Failed = -1,
            Off = 0,
            PriorityOnly = 1,
            AlarmsOnly = 2
        }

        private const uint STATUS_SUCCESS = 0;

        private readonly INtQueryWnfStateDataWrapper _ntQueryWnfStateDataWrapper;
        private readonly IFocusSessionManagerWrapper _focusSessionManagerWrapper;

        public FocusAssistService() : this(new NtQueryWnfStateDataWrapper(), new FocusSessionManagerWrapper()) { }

        public FocusAssistService(INtQueryWnfStateDataWrapper ntQueryWnfStateDataWrapper, IFocusSessionManagerWrapper focusSessionManagerWrapper)
        {
            _ntQueryWnfStateDataWrapper = ntQueryWnfStateDataWrapper;
            _focusSessionManagerWrapper = focusSessionManagerWrapper;
        }

        /// <summary>
        /// NotSupported where the WNF query does not exist, Failed when it answers with an error or
        /// with a profile number this enum does not know.
        /// </summary>
        public FocusAssistState GetFocusAssistState()
        {
            IntPtr pStateName = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WnfStateName)));
            try
            {
                Marshal.StructureToPtr(FocusAssistWnfStateNames.QuietHoursActiveProfileChanged, pStateName, false);
                // The 4-byte state data lands in the buffer pointer itself.
                uint bufferSize = sizeof(int);
                uint status = _ntQueryWnfStateDataWrapper.NtQueryWnfStateData(pStateName, IntPtr.Zero, IntPtr.Zero,
                    out uint _, out IntPtr buffer, ref bufferSize);
                if (status != STATUS_SUCCESS)
                {
                    LoggerFactory.Warn<FocusAssistService>($"NtQueryWnfStateData returned 0x{status:X8}");
                    return FocusAssistState.Failed;
                }

                int profile = unchecked((int)(buffer.ToInt64() & 0xFFFFFFFF));
                return Enum.IsDefined(typeof(FocusAssistState), profile) && profile >= 0
                    ? (FocusAssistState)profile
                    : FocusAssistState.Failed;
            }
            catch (Exception ex) when (ex is DllNotFoundException || ex is EntryPointNotFoundException)
            {
                LoggerFactory.Info<FocusAssistService>($"Focus Assist state not available: {ex.Message}");
                return FocusAssistState.NotSupported;
            }
            finally
            {
                Marshal.FreeHGlobal(pStateName);
            }
        }

        public bool IsFocusModeActive() => _focusSessionManagerWrapper.IsFocusActive;
    }
}
