/*
 * Launches a plugin executable stored under the common application data folder, through the base
 * class's trusted full-path branch. The constructor resolves the path once and prefers the x86
 * build over the x64 build. When neither file exists or resolution throws, the reason is logged
 * and exeFullPath stays unset, so a later Launch fails with the not-exist-or-not-trusted message.
 */
using System;
using System.IO;
using Evritra.VantageService.Utilities.LogUtil;

namespace SecurityCenter.Services
{
    class QuickSettingAgent : LaunchSupportedApplication
    {
        private const string QuickSettingExe = "Evritra\\ImController\\Plugins\\EvritraBatteryGaugePackage\\x86\\QuickSetting.exe";
        private const string QuickSettingExeX64 = "Evritra\\ImController\\Plugins\\EvritraBatteryGaugePackage\\x64\\QuickSetting.exe";

        public QuickSettingAgent() {
            isSystem32App = false;
            GetExeFullPath();
        }

        private void GetExeFullPath()
        {
            try
            {
                string exePathX86 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), QuickSettingExe);
                string exePathX64 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), QuickSettingExeX64);

                // Existence is checked here at construction; Launch checks it again before the
                // trust check.
                if (File.Exists(exePathX86))
                {
                    exeFullPath = exePathX86;
                }
                else if (File.Exists(exePathX64))
                {
                    exeFullPath = exePathX64;
                }
                else
                {
                    Logger.Log(Logger.Level.Error, $"QuickSettingAgent.GetExeFullPath failed for exe file not exist. x86 file path: {exePathX86}, x64 path: {exePathX64}.");
                }

            }
            catch (Exception e)
            {
                Logger.Log(Logger.Level.Error, "QuickSettingAgent.GetExeFullPath failed for exception, error message: " + e.Message);
            }
        }
    }
}
