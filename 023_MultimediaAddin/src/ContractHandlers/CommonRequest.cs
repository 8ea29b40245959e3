/*
 * Wraps current-user registry access, keep-alive requests and a random-number helper as static
 * methods for the add-in's contract handlers. Each read or write opens or creates its key under
 * HKEY_CURRENT_USER for that call only. Every exception is caught, logged and replaced by a
 * default, so callers never see a registry failure from these methods, except from
 * DeletedPluginsRegKey, which has no handler. Boolean values are stored as DWORD 1 or 0 and pass
 * through the DWORD methods. RequestKeepAlive runs its check and its action under one static lock.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using MultimediaAddin.ContractHandlers.AppScenario;
using System;
using System.Text;

namespace MultimediaAddin.ContractHandlers
{
    public class CommonRequest
    {
        /// <summary>
        /// Shared by every caller of RequestKeepAlive so that reading the alive status and then
        /// requesting or cancelling keep-alive happen as one step. Without it, two threads could
        /// read different statuses and finish in the opposite order, leaving the environment set by
        /// the older reading.
        /// </summary>
        private static object _lock = new object();

        private const string ImcReceiveEvents = "ImController.Privilege.ReceiveEvents";

        public static void RequestKeepAlive()
        {
            try
            {
                lock (_lock)
                {
                    // True keeps the add-in alive and false cancels it. Every call does one or the
                    // other, so calling this after any status change brings the environment in
                    // line with the current status.
                    if (GetAllAliveStatus())
                    {
                        Evritra.VantageService.Utilities.Addin.AddinEnvironment.RequestKeepAlive();
                        LogUtil.Logger.Info("Request Keep Alive");
                    }
                    else
                    {
                        Evritra.VantageService.Utilities.Addin.AddinEnvironment.CancelKeepAlive();
                        LogUtil.Logger.Info("Cancel Keep Alive");
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the status check or from either environment call end here and
                // are only logged.
                LogUtil.Logger.Error("request keep alive: " + e.Message);
            }
        }

        /// <summary>
        /// Forwards to AppScenarioAgent.GetAliveStatus, which is the only input that decides
        /// between keeping alive and cancelling.
        /// </summary>
        private static bool GetAllAliveStatus()
        {
            return AppScenarioAgent.GetAliveStatus();
        }

        public static void DeletedPluginsRegKey()
        {

            // The false argument makes a missing key a no-op, so repeated calls are harmless.
            // Other failures, such as access errors, are not caught here and reach the caller.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\ImController\PluginData\DolbyAudioPlugin", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\ImController\PluginData\EvritraAppScenarioPlugin", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\ImController\PluginData\EvritraAudioPlugin", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Evritra\ImController\PluginData\EvritraCameraPlugin", false);

        }

        public static void RemoveFeatureRegKey()
        {
            try
            {
                // Opened writable because values are deleted. A missing key yields null, and the
                // method then does nothing.
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(@"Software\Evritra\VantageService\AddinData\MultimediaAddin\Dolby", true))
                {
                    if (subkey != null)
                    {
                        // Passing false makes an absent value a no-op rather than an exception.
                        subkey.DeleteValue("ECourseStatus", false);
                        subkey.DeleteValue("VoIPEnabled", false);
                        subkey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("RemoveFeatureRegKey Exception: " + e.Message);
            }
        }

        public static bool CreateRegKey(string path)
        {
            try
            {
                // CreateSubKey also opens a key that already exists, so true means the key is
                // present afterwards, whether or not this call created it.
                using (RegistryKey subkey = Registry.CurrentUser.CreateSubKey(path))
                {
                    if (subkey != null)
                    {
                        subkey.Close();
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("CreateRegKey failed: " + path + e.Message);
            }
            return false;
        }


        /// <summary>
        /// Returns defaultValue when the key or the value is missing, or when the stored value is
        /// not an int; in that case the cast throws and the catch leaves retval unchanged.
        /// </summary>
        public static int ReadRegDword(string path, string item, int defaultValue=0)
        {
            int retval = defaultValue;
            try
            {
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (subkey != null)
                    {
                        // GetValue falls back to defaultValue only when the value name is absent.
                        // A string stored under item makes the cast throw.
                        retval = (int)subkey.GetValue(item, defaultValue);
                        subkey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("ReadRegDword failed: " + item + e.Message);
            }
            return retval;
        }


        public static bool ReadRegBool(string path, string item, bool defaultValue = false)
        {
            // Example: a defaultValue of true becomes 1, so a missing value reads as 1 and the
            // result is true. A stored 0 or any negative number gives false.
            int def = defaultValue ? 1 : 0;
            int retval = ReadRegDword(path, item, def);
            return retval > 0;
        }

        public static string ReadRegString(string path, string item)
        {

            string retval = string.Empty;
            try
            {
                using (RegistryKey subkey = Registry.CurrentUser.OpenSubKey(path))
                {
                    if (subkey != null)
                    {
                        // A stored value that is not a string makes this cast throw, which leaves
                        // retval as the empty string.
                        retval = (string)subkey.GetValue(item, string.Empty);

                        subkey.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("ReadRegString failed: " + e.Message);
            }
            return retval;
        }

        public static void WriteRegDword(string path, string item, int result)
        {
            try
            {
                // Creates the key path when needed, so writes work on first use. An int passed to
                // SetValue is stored as a DWORD.
                using (RegistryKey subkey = Registry.CurrentUser.CreateSubKey(path))
                {
                    if (subkey != null)
                    {
                        subkey.SetValue(item, result);
                        subkey.Close();
                        LogUtil.Logger.Info("Update Reg Key: " + item + " to: " + result.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("WriteRegDword failed: " + e.Message);
            }
        }

        public static void WriteRegBool(string path, string item, bool value)
        {
            int v = value ? 1 : 0;
            WriteRegDword(path, item, v);
        }

        public static void WriteRegString(string path, string item, string value)
        {
            try
            {
                using (RegistryKey subkey = Registry.CurrentUser.CreateSubKey(path))
                {
                    if (subkey != null)
                    {
                        subkey.SetValue(item, value);
                        subkey.Close();
                        LogUtil.Logger.Info("Update Reg Key: " + item + " to: " + value);
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("WriteRegString failed: " + e.Message);
            }
        }

        /// <summary>
        /// Draws four cryptographic random bytes as an unsigned 32-bit number and reduces it modulo
        /// nMaxValue, so the result runs from 0 to one below the absolute value of nMaxValue. For
        /// example, with nMaxValue 60 a draw of 130 returns 10. If nMaxValue is 0 the modulo
        /// throws, the empty catch swallows it, and 2000 is returned.
        /// </summary>
        public static int GetRandomNumber(int nMaxValue)
        {
            int rvalue = 2000;
            try
            {
                using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    byte[] randomNumber = new byte[4];
                    rng.GetBytes(randomNumber);
                    return (int)(BitConverter.ToUInt32(randomNumber, 0) % nMaxValue);
                }
            }
            catch(Exception)
            {

            }

            return rvalue;
        }
    }
}
