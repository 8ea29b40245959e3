using System;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// Passes the system's suspend and resume notices to the agent.
    /// </summary>
    public class MessagePumpManager
    {
        public static MessagePumpManager Instance { get; } = new MessagePumpManager();

        private OnSystemSuspendDelegate _onSuspend;
        private OnSystemResumeDelegate _onResume;

        public void StartMessagePump(OnSystemSuspendDelegate onSuspend, OnSystemResumeDelegate onResume)
        {
            _onSuspend = onSuspend;
            _onResume = onResume;
            try
            {
                SystemEvents.PowerModeChanged -= OnPowerModeChanged;
                SystemEvents.PowerModeChanged += OnPowerModeChanged;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("StartMessagePump failed: " + e.Message);
            }
        }

        private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                _onSuspend?.Invoke();
            }
            else if (e.Mode == PowerModes.Resume)
            {
                _onResume?.Invoke();
            }
        }
    }
}
