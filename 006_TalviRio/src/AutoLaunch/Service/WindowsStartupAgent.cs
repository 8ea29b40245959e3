/*
 * Writes, reads and deletes named values under the current user's Run key, the registry list of
 * programs Windows starts at sign-in. Each call builds its own RegistryHelper and catches
 * exceptions, logging them only as warnings. A failed write or delete is therefore invisible to
 * callers, and a failed read returns null.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.RegistryUtil;
using TalviRio.AutoLaunch.Service;
using System;

namespace TalviRio.AutoLaunch.Service
{
    public class WindowsStartupAgent : IWindowsStartupAgent
    {
        /// <summary>
        /// The HKCU prefix in this path selects the current user hive for the helper.
        /// </summary>
        public static readonly string WindowsStartupKey = @"HKCU\SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        public void SetStartupValue(string name, string value)
        {
            try
            {
                RegistryHelper registryHelper = new RegistryHelper();
                // The value is written with the string registry type.
                registryHelper.WriteValue(WindowsStartupKey, name, value, true, RegistryValueType.String);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"SetStartupValue failed, name: {name}, error: {e.Message}");
            }
        }

        public object GetStartupValue(string name)
        {
            object value = null;
            try
            {
                RegistryHelper registryHelper = new RegistryHelper();
                value = registryHelper.QueryValue(WindowsStartupKey, name, true);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"GetStartupValue failed, name: {name}, error: {e.Message}");
            }

            return value;
        }

        public void DeleteStartup(string name)
        {
            try
            {
                RegistryHelper registryHelper = new RegistryHelper();
                registryHelper.DeleteValue(WindowsStartupKey, name, true);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn($"DeleteStartup failed, name: {name}, error: {e.Message}");
            }
        }
    }
}
