using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// Keeps the widget host's path in the machine's registry, where the AMO hot-key launcher
    /// looks for the program to start.
    /// </summary>
    public static class RegForAmoHelper
    {
        private const string HostPathKey = @"SOFTWARE\Evritra\VantageService\AddinData\BatteryWidgetAddin";
        private const string HostPathValueName = "WidgetHostPath";

        public static void RecordHostPathInReg()
        {
            try
            {
                var hostPath = PathUtil.GetWidgetHostExePath();
                using(var key = Registry.LocalMachine.CreateSubKey(HostPathKey))
                {
                    key.SetValue(HostPathValueName, hostPath, RegistryValueKind.String);
                }

                LogUtil.Logger.Info("Record host path in registry: " + hostPath);
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Record host path in registry failed: " + e.Message);
            }
        }

        public static void DeleteHostPathInReg()
        {
            try
            {
                using(var key = Registry.LocalMachine.OpenSubKey(HostPathKey, true))
                {
                    key?.DeleteValue(HostPathValueName, false);
                }

                LogUtil.Logger.Info("Delete host path in registry");
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Delete host path in registry failed: " + e.Message);
            }
        }
    }
}
