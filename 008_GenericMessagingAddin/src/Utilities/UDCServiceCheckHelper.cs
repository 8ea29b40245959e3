using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.Shared.Telemetry;

namespace GenericMessagingAddin.Utilities
{
    /// <summary>
    /// Reports the version of the installed UDC service (read from its service registration) as a
    /// metric, so a modular update that happened before the daily task is reported again.
    /// </summary>
    public static class UDCServiceCheckHelper
    {
        public const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\UDCService";

        public static string GetUDCServiceVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(ServiceKey))
            {
                string imagePath = key?.GetValue("ImagePath") as string;
                if (string.IsNullOrWhiteSpace(imagePath))
                {
                    return null;
                }
                imagePath = Environment.ExpandEnvironmentVariables(imagePath.Trim().Trim('"'));
                return File.Exists(imagePath) ? FileVersionInfo.GetVersionInfo(imagePath).FileVersion : null;
            }
        }

        public static void ReportUDCServiceVersionMetrics()
        {
            try
            {
                string version = GetUDCServiceVersion();
                if (version == null)
                {
                    LogUtil.Logger.Info("UDCServiceCheckHelper: UDC service is not installed");
                    return;
                }
                var metric = new MessagingEvent("UDCServiceVersion");
                metric.Data["Version"] = version;
                EventLogger.GetInstance().Log(metric);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"UDCServiceCheckHelper: {ex.Message}");
            }
        }
    }
}
