using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;
using System;

namespace GarneVel.VirtualExpertAddin.Utils
{
    /// <summary>
    /// The helper class for Evritra.VantageService.Utilities.Addin.AddinSetting
    /// </summary>
    public static class AddinSettingHelper
    {
        /// <summary>
        /// Write a key-value pair into the HKLM path
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Write(string key, string value)
        {
            // Errors are logged and reported as false, so callers can't tell a failed write from a
            // write the setting store itself rejected.
            try
            {
                return AddinSetting.LocalMachine.Write(key, value);
            }
            catch (Exception e)
            {
                Logger.Error("write " + key + " failed: error: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Clear the key-value pair from the HKLM path
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool Clear(string key)
        {
            try
            {
                return AddinSetting.LocalMachine.Delete(key);
            }
            catch (Exception e)
            {
                // This message says "write" although the operation is a delete.
                Logger.Error("write " + key + " failed: error: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Read the key-value pair from the HKLM path
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Read(string key)
        {
            try
            {
                return AddinSetting.LocalMachine.Read(key);
            }
            catch (Exception e)
            {
                Logger.Error("read " + key + " failed, error: " + e.Message);
            }
            // A failed read gives an empty string, but a missing key gives whatever
            // AddinSetting.Read returns, so callers should test for both empty and null.
            return string.Empty;
        }
    }
}
