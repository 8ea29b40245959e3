/*
 * Makes sure the current user's registry session value "params" holds "-close", creating the key
 * if needed. StartSession calls this before each launch and stops with RescueRegistryException on
 * a false result.
 */
using Evritra.VantageService.Utilities;
using Microsoft.Win32;

namespace GarneVel.VirtualExpertAddin.RemoteDesktop.Utils
{
    class RescueRegistryManager
    {
        private const string KeyPath = @"SOFTWARE\LogMeInRescue\Session";
        private const string ValueName = "params";
        private const string ValueData = "-close";

        public static bool EnsureRescueRegistry()
        {
            // CreateSubKey opens the key for writing if it exists, or creates it otherwise.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                if (key != null)
                {
                    var value = key.GetValue(ValueName);
                    // The value is rewritten only when it is absent or differs, e.g. "-open"
                    // becomes "-close".
                    if (value == null || value.ToString() != ValueData)
                    {
                        key.SetValue(ValueName, ValueData, RegistryValueKind.String);
                    }
                    return true;
                }
                LogUtil.Logger.Error(@"Failed to access or create the registry key: SOFTWARE\LogMeInRescue\Session");
                return false;
            }
        }
    }
}
