using Evritra.VantageService.Utilities;
using System;
using System.ServiceProcess;

namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// Restarts the hotkey service so that it reads the mic-mute mode again.
    /// </summary>
    internal static class SvcCtrlResetMute
    {
        public static bool ResetMute(string serviceName)
        {
            TimeSpan timeout = TimeSpan.FromSeconds(Constants.SystemChangeTimeOut);
            try
            {
                using (ServiceController service = new ServiceController(serviceName))
                {
                    if (service.Status != ServiceControllerStatus.Stopped)
                    {
                        service.Stop();
                        service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                    }
                    service.Start();
                    service.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ResetMute " + serviceName + " failed: " + ex.Message);
                return false;
            }
        }
    }
}
