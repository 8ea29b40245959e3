/*
 * Reads the user's first preferred UI language from the registry and returns null when the key or
 * value is missing, empty or unreadable.
 */
using System;
using Evritra.VantageService.Utilities.LogUtil;
using Microsoft.Win32;
using System.Globalization;

namespace GestureMuteAlert.Utils
{
    public class Preferrence
    {
        public static string GetPreferredUILanguage()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\International\\User Profile"))
                {
                    if (key != null)
                    {
                        // The value is a multi-string list in order of preference; any other value
                        // type fails the as-cast and leads to null.
                        string[] preferredLanguages = key.GetValue("Languages") as string[];
                        if (preferredLanguages != null && preferredLanguages.Length >= 1)
                        {
                            return preferredLanguages[0];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetPreferredUILanguage from registry: " + CultureInfo.CurrentUICulture.Name + ", " + ex.Message);
            }

            return null;
        }
    }
}
