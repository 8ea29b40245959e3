/*
 * Detects whether a registry path, or any key above it, is a registry symbolic link. It opens each
 * key with the open-link option and looks for a SymbolicLinkValue of link type.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Impersonate;
using Vanara.PInvoke;

namespace GarneVel.CoreAddin.ContractHandlers.RegContract
{
    public class SymLinkKeyHelper
    {
        /// <summary>
        /// Maps short and long hive names to predefined handles; the default comparer makes the
        /// lookup case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, HKEY> KeyMap = new Dictionary<string, HKEY>
        {
            ["HKCR"] = HKEY.HKEY_CLASSES_ROOT,
            ["HKEY_CLASSES_ROOT"] = HKEY.HKEY_CLASSES_ROOT,
            ["HKCU"] = HKEY.HKEY_CURRENT_USER,
            ["HKEY_CURRENT_USER"] = HKEY.HKEY_CURRENT_USER,
            ["HKLM"] = HKEY.HKEY_LOCAL_MACHINE,
            ["HKEY_LOCAL_MACHINE"] = HKEY.HKEY_LOCAL_MACHINE,
            ["HKUS"] = HKEY.HKEY_USERS,
            ["HKEY_USERS"] = HKEY.HKEY_USERS,
            ["HKCC"] = HKEY.HKEY_CURRENT_CONFIG,
            ["HKEY_CURRENT_CONFIG"] = HKEY.HKEY_CURRENT_CONFIG
        };

        /// <summary>
        /// Returns false for a path without a backslash, an unknown hive, or any exception, which
        /// is logged as a warning. HKCU is rewritten to HKEY_USERS\&lt;SID of the impersonated
        /// user&gt;, because the service's own current-user hive is not the logged-on user's. The
        /// walk then checks the full path first and drops one trailing segment at a time; for
        /// "HKCU\A\B" it checks &lt;sid&gt;\A\B, then &lt;sid&gt;\A, then &lt;sid&gt;.
        /// </summary>
        public static bool IsSymlinkRegistryKey(string registryKey)
        {
            try
            {
                var pos = registryKey.IndexOf('\\');
                if (pos < 0)
                {
                    return false;
                }
                var hive = registryKey.Substring(0, pos);
                if (!KeyMap.TryGetValue(hive, out var hKey))
                {
                    return false;
                }
                var subKey = registryKey.Substring(pos + 1);
                if (hKey == HKEY.HKEY_CURRENT_USER)
                {
                    // Only the SID lookup runs impersonated; the key checks below run under the
                    // process's own identity.
                    using (new ImpersonateHelper())
                    {
                        using (var user = WindowsIdentity.GetCurrent())
                        {
                            var userSid = user.User?.Value;
                            if (userSid != null)
                            {
                                hKey = HKEY.HKEY_USERS;
                                subKey = userSid + "\\" + subKey;
                            }
                        }
                    }
                }

                var key = subKey;
                while (!string.IsNullOrEmpty(key))
                {
                    if (IsSymlinkKey(hKey, key))
                    {
                        return true;
                    }
                    var i = key.LastIndexOf('\\');
                    if (i < 0) break;
                    key = key.Substring(0, i);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn(e.Message);
            }
            return false;
        }

        /// <summary>
        /// REG_OPTION_OPEN_LINK opens the link key itself rather than its target. The value query
        /// passes no buffer, because only the value's type is needed. A key that cannot be opened
        /// counts as not a link, and the handle is disposed in every case.
        /// </summary>
        private static bool IsSymlinkKey(HKEY hKey, string subKey)
        {
            var flags = AdvApi32.RegOpenOptions.REG_OPTION_OPEN_LINK;
            var samDesired = AdvApi32.REGSAM.KEY_READ;
            var res = AdvApi32.RegOpenKeyEx(hKey, subKey, flags, samDesired, out var phkResult);

            try
            {
                if (res == Win32Error.ERROR_SUCCESS)
                {
                    uint cbData = 0;
                    res = AdvApi32.RegQueryValueEx(phkResult, "SymbolicLinkValue", IntPtr.Zero, out var lpType, IntPtr.Zero, ref cbData);
                    if (res == Win32Error.ERROR_SUCCESS && lpType == REG_VALUE_TYPE.REG_LINK)
                    {
                        return true;
                    }
                }
            }
            finally
            {
                phkResult.Dispose();
            }
            
            return false;
        }
    }
}
