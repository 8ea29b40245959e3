/*
 * Reads location-permission settings from the Windows registry and returns them as a five-part
 * tuple of nullable LocationPermission values: system-wide, current user, the companion package,
 * its beta package and the enterprise settings package. GetDetailedLocationPermission is the entry
 * point. For the system, current-user and companion entries it tries the newer ConsentStore key
 * first, and falls back to an older key only when the first gives no usable value. The companion's
 * older key contains a package SID, which GetCompanionPackageSSID looks up under HKLM each time
 * LocationForCompanionRegKey_RS3 is read. As a side effect, the public static str*RS fields record
 * which key path was last opened for each entry, and they keep that value across calls.
 */
using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace LocationPermissionCheck
{
    /// <summary>
    /// Coverage tools skip this class; every result it produces depends on the local machine's
    /// registry.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class LocationPermissionCheck
    {
        /// <summary>
        /// Numbering starts at 1, so the default value 0 is not a named member. Registry text is
        /// matched to these names case-insensitively, and a numeric string such as "2" maps to the
        /// member with that number.
        /// </summary>
        public enum LocationPermission
        {
            Allow = 1,
            Prompt = 2,
            Deny = 3
        }

        /// <summary>
        /// Parent HKLM key whose subkeys are named after packages; GetCompanionPackageSSID searches
        /// it for the companion package and reads that subkey's PackageSid value.
        /// </summary>
        static string REGKEY_PRE_FOR_PACKAGE_SSID = @"SOFTWARE\Microsoft\SecurityManager\CapAuthz\ApplicationsEx\";
        static string REGVAL_FOR_PACKAGE_SSID = @"PackageSid";

        public static string REGKEY_LOCATION_FOR_SYSTEM_RS4 = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location";
        static string REGVAL_LOCATION_FOR_SYSTEM_RS4 = @"Value";

        public static string REGKEY_LOCATION_FOR_SYSTEM_RS3 = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Sensor\Overrides\{BFA794E4-F964-4FDB-90F6-51056BFE4B44}";
        static string REGVAL_LOCATION_FOR_SYSTEM_RS3 = @"SensorPermissionState";

        public static string REGKEY_LOCATION_FOR_CURRENT_USER_RS4 = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location";
        static string REGVAL_LOCATION_FOR_CURRENT_USER_RS4 = @"Value";

        public static string REGKEY_LOCATION_FOR_CURRENT_USER_RS3 = @"Software\Microsoft\Windows\CurrentVersion\DeviceAccess\Global\{BFA794E4-F964-4FDB-90F6-51056BFE4B44}";
        static string REGVAL_LOCATION_FOR_CURRENT_USER_RS3 = @"Value";

        public static string REGKEY_LOCATION_OF_COMPANION_RS4 = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\E046963F.EvritraCompanion_k1h2ywk1493x8";
        static string REGVAL_LOCATION_FOR_COMPANION_RS4 = @"Value";

        public static string REGKEY_LOCATION_OF_COMPANION_BETA_RS4 = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\E046963F.EvritraCompanionBeta_k1h2ywk1493x8";
        static string REGVAL_LOCATION_FOR_COMPANION_BETA_RS4 = @"Value";

        static string REGKEY_LOCATION_OF_ENTERPRISE_RS4 = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";
        static string REGVAL_LOCATION_FOR_ENTERPRISE_RS4 = @"Value";

        /// <summary>
        /// The older per-package key is built as prefix + package SID + suffix. The prefix ends
        /// with a backslash and the suffix starts with one, so the SID forms its own path segment.
        /// </summary>
        public static string REGKEY_PRE_FOR_LOCATION_OF_COMPANION_RS3 = @"Software\Microsoft\Windows\CurrentVersion\DeviceAccess\";
        public static string REGKEY_SUF_FOR_LOCATION_OF_COMPANION_RS3 = @"\{BFA794E4-F964-4FDB-90F6-51056BFE4B44}";
        static string REGVAL_LOCATION_FOR_COMPANION_RS3 = @"Value";

        public static string LocationForCompanionRegKey_RS3
        {
            get
            {
                // Recomputed on every read, so each access repeats the HKLM SID lookup. If no SID
                // is found, the SID part adds nothing (string concatenation treats null as empty),
                // and the result is just the prefix followed by the suffix.
                return REGKEY_PRE_FOR_LOCATION_OF_COMPANION_RS3 + GetCompanionPackageSSID() + REGKEY_SUF_FOR_LOCATION_OF_COMPANION_RS3;
            }
        }

        /// <summary>
        /// Paths of the key last opened for the system, current-user, companion, beta and
        /// enterprise results. Only GetDetailedLocationPermission assigns them and it never clears
        /// them, so a path set by an earlier call stays when a later call finds no key.
        /// </summary>
        public static string strDeviceRS = string.Empty;
        public static string strServiceRS = string.Empty;
        public static string strCompanionRS = string.Empty;
        public static string strCompanionBetaRS = string.Empty;
        public static string strEnterpriseRS = string.Empty;

        /// <summary>
        /// Returns the companion package's SID string. It returns an empty string when the parent
        /// key, a matching package subkey or its PackageSid value is missing. A value that exists
        /// but is not a string gives null through the as cast.
        /// </summary>
        private static string GetCompanionPackageSSID()
        {
            string strPackgeSSID = string.Empty;
            // This opens the 64-bit registry view, as the permission reads do.
            RegistryKey hklmCaps = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            if (hklmCaps != null)
            {
                // OpenSubKey returns null when the key does not exist, so each level is checked
                // before it is used.
                RegistryKey appx = hklmCaps.OpenSubKey(REGKEY_PRE_FOR_PACKAGE_SSID);
                if (appx != null)
                {
                    // The first subkey name that starts with the companion name followed by an
                    // underscore and ends with the publisher suffix is used, so the beta package
                    // name does not match.
                    string appxkey = appx.GetSubKeyNames()
                                         .FirstOrDefault(x => x.StartsWith("E046963F.EvritraCompanion_") &&
                                                         x.EndsWith("k1h2ywk1493x8"));
                    if (!string.IsNullOrEmpty(appxkey))
                    {
                        RegistryKey appxKey = appx.OpenSubKey(appxkey);
                        if (appxKey != null)
                        {
                            strPackgeSSID = appxKey.GetValue(REGVAL_FOR_PACKAGE_SSID) as string;
                            appxKey.Close();
                        }
                    }

                    appx.Close();
                }
            }

            return strPackgeSSID;
        }

        /// <summary>
        /// Reads one raw value from a key under the 64-bit HKLM view and returns it unconverted. It
        /// gives null when the key or the value is missing. On any exception it logs the message
        /// and returns null.
        /// </summary>
        private static object GetLocationRegValue(string regkey, string regvalue)
        {
            try
            {
                RegistryKey rk;
                object result = null;
                rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (rk != null)
                {
                    RegistryKey geo = rk.OpenSubKey(regkey);
                    if (geo != null)
                    {
                        result = geo.GetValue(regvalue);
                        geo.Close();
                    }
                    rk.Close();
                }

                return result;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("GetLocationRegValue exception: " + e.Message);
                return null;
            }
        }

        //registry key: (RS4=Redstone4, RS3=Redstone3)
        //cu: HKCU -> Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location (RS4)
        //cu: HKCU -> Software\Microsoft\Windows\CurrentVersion\DeviceAccess\Global\{BFA794E4-F964-4FDB-90F6-51056BFE4B44} (RS3)
        //system: HKLM -> SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location (RS4)
        //system: HKLM -> SOFTWARE\Microsoft\Windows NT\CurrentVersion\Sensor\Overrides\{BFA794E4-F964-4FDB-90F6-51056BFE4B44} (RS3)
        public static Tuple<LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?, LocationPermission?> GetDetailedLocationPermission()
        {
            // lp serves only as the out target of Enum.TryParse. Each result slot stays null
            // unless its key, its value and the parse all succeed.
            LocationPermission lp;
            LocationPermission? lpSystem = null;
            LocationPermission? lpCU = null;
            LocationPermission? lpCompanion = null;
            LocationPermission? lpBeta = null;
            LocationPermission? lpEnterprise = null;

            // A single try covers every read, so an exception stops the reads that remain. Slots
            // filled before it are still returned, and the rest stay null.
            try
            {
                RegistryKey rk;
                RegistryKey geo;
                object lvalue;
                // HKLM is opened in the 64-bit view, so even a 32-bit process reads the native
                // registry view here.
                rk = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                if (rk != null)
                {
                    geo = rk.OpenSubKey(REGKEY_LOCATION_FOR_SYSTEM_RS4);
                    if (geo != null)
                    {
                        // The path is recorded as soon as the key opens, before its value is
                        // known. If the value then fails to parse and the older key also exists,
                        // the older path overwrites this one.
                        strDeviceRS = REGKEY_LOCATION_FOR_SYSTEM_RS4;
                        lvalue = geo.GetValue(REGVAL_LOCATION_FOR_SYSTEM_RS4);
                        // A missing value here leaves the slot null without a log entry, unlike
                        // the current-user and package reads below.
                        if (lvalue != null)
                        {
                            // Case-insensitive parse of the value's text: "allow" gives Allow and
                            // "3" gives Deny. Any other integer text, such as "7", also parses and
                            // yields an unnamed enum value instead of a log entry.
                            if (Enum.TryParse(lvalue.ToString(), true, out lp))
                            {
                                lpSystem = lp;
                            }
                            else
                            {
                                LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKLM\\{1}\\{2}!", lvalue, geo.Name, REGVAL_LOCATION_FOR_SYSTEM_RS4));
                            }
                        }

                        geo.Close();
                    }

                    // Falls back to the older system key only when the newer key is absent or its
                    // value was missing or could not be parsed.
                    if (!lpSystem.HasValue)
                    {
                        geo = rk.OpenSubKey(REGKEY_LOCATION_FOR_SYSTEM_RS3);
                        if (geo != null)
                        {
                            strDeviceRS = REGKEY_LOCATION_FOR_SYSTEM_RS3;
                            // The older key is read as a number, not as text. A DWORD comes back
                            // as a boxed int, while a missing value or a value of another type
                            // becomes null through the as cast.
                            int? n = geo.GetValue(REGVAL_LOCATION_FOR_SYSTEM_RS3) as int?;
                            if (n.HasValue)
                            {
                                // Maps 0 to Deny and 1 to Allow. This key never produces Prompt,
                                // and any other number is logged and leaves the system slot null.
                                if (n == 0)
                                {
                                    lpSystem = LocationPermission.Deny;
                                }
                                else if (n == 1)
                                {
                                    lpSystem = LocationPermission.Allow;
                                }
                                else
                                {
                                    LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKLM\\{1}\\{2}!", n, geo.Name, REGVAL_LOCATION_FOR_SYSTEM_RS3));
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info("Unexpect null value of HKLM\\" + geo.Name + "\\" + REGVAL_LOCATION_FOR_SYSTEM_RS3 + "!");
                            }
                            geo.Close();
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info("Cannot open HKLM registry hive!");
                }
                // The current user's hive is opened in the 32-bit view. The same rk handle then
                // serves the current-user, companion, beta and enterprise reads that follow.
                rk = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                if (rk != null)
                {
                    // Follows the same newer-then-older pattern as the system slot, but both keys
                    // hold text values parsed by Enum.TryParse, and a missing value is logged.
                    geo = rk.OpenSubKey(REGKEY_LOCATION_FOR_CURRENT_USER_RS4);
                    if (geo != null)
                    {
                        strServiceRS = REGKEY_LOCATION_FOR_CURRENT_USER_RS4;
                        lvalue = geo.GetValue(REGVAL_LOCATION_FOR_CURRENT_USER_RS4);
                        if (lvalue != null)
                        {
                            if (Enum.TryParse(lvalue.ToString(), true, out lp))
                            {
                                lpCU = lp;
                            }
                            else
                            {
                                LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKCU\\{1}\\{2}!", lvalue, geo.Name, REGVAL_LOCATION_FOR_CURRENT_USER_RS4));
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("Unexpect null value of HKCU\\" + geo.Name + "\\" + REGVAL_LOCATION_FOR_CURRENT_USER_RS4 + "!");
                        }
                        geo.Close();
                    }

                    // As with the system slot, the older key is tried only when the newer one
                    // produced no parsed value, and strServiceRS then holds the older path.
                    if (!lpCU.HasValue)
                    {
                        geo = rk.OpenSubKey(REGKEY_LOCATION_FOR_CURRENT_USER_RS3);
                        if (geo != null)
                        {
                            strServiceRS = REGKEY_LOCATION_FOR_CURRENT_USER_RS3;
                            lvalue = geo.GetValue(REGVAL_LOCATION_FOR_CURRENT_USER_RS3);
                            if (lvalue != null)
                            {
                                if (Enum.TryParse(lvalue.ToString(), true, out lp))
                                {
                                    lpCU = lp;
                                }
                                else
                                {
                                    LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKCU\\{1}\\{2}!", lvalue, geo.Name, REGVAL_LOCATION_FOR_CURRENT_USER_RS3));
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info("Unexpect null value of HKCU\\" + geo.Name + "\\" + REGVAL_LOCATION_FOR_CURRENT_USER_RS3 + "!");
                            }
                            geo.Close();
                        }
                    }

                    // The companion result comes from its own per-package subkey under the
                    // ConsentStore location key, independent of the current-user value read above.
                    geo = rk.OpenSubKey(REGKEY_LOCATION_OF_COMPANION_RS4);
                    if (geo != null)
                    {
                        strCompanionRS = REGKEY_LOCATION_OF_COMPANION_RS4;
                        lvalue = geo.GetValue(REGVAL_LOCATION_FOR_COMPANION_RS4);
                        if (lvalue != null)
                        {
                            if (Enum.TryParse(lvalue.ToString(), true, out lp))
                            {
                                lpCompanion = lp;
                            }
                            else
                            {
                                LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKCU\\{1}\\{2}!", lvalue, geo.Name, REGVAL_LOCATION_FOR_COMPANION_RS4));
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("Unexpect null value of HKCU\\" + geo.Name + "\\" + REGVAL_LOCATION_FOR_COMPANION_RS4 + "!");
                        }
                        geo.Close();
                    }

                    if (!lpCompanion.HasValue)
                    {
                        // LocationForCompanionRegKey_RS3 is evaluated here and again for
                        // strCompanionRS, so the HKLM SID lookup runs twice, once for each
                        // evaluation.
                        geo = rk.OpenSubKey(LocationForCompanionRegKey_RS3);
                        if (geo != null)
                        {
                            strCompanionRS = LocationForCompanionRegKey_RS3;
                            lvalue = geo.GetValue(REGVAL_LOCATION_FOR_COMPANION_RS3);
                            if (lvalue != null)
                            {
                                if (Enum.TryParse(lvalue.ToString(), true, out lp))
                                {
                                    lpCompanion = lp;
                                }
                                else
                                {
                                    LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKCU\\{1}\\{2}!", lvalue, geo.Name, REGVAL_LOCATION_FOR_COMPANION_RS3));
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info("Unexpect null value of HKCU\\" + geo.Name + "\\" + REGVAL_LOCATION_FOR_COMPANION_RS3 + "!");
                            }
                            geo.Close();
                        }
                    }

                    // The beta and enterprise packages have only the newer key and no older
                    // fallback, so when that key is absent their slots stay null and their path
                    // fields keep any earlier value.
                    geo = rk.OpenSubKey(REGKEY_LOCATION_OF_COMPANION_BETA_RS4);
                    if (geo != null)
                    {
                        strCompanionBetaRS = REGKEY_LOCATION_OF_COMPANION_BETA_RS4;
                        lvalue = geo.GetValue(REGVAL_LOCATION_FOR_COMPANION_BETA_RS4);
                        if (lvalue != null)
                        {
                            if (Enum.TryParse(lvalue.ToString(), true, out lp))
                            {
                                lpBeta = lp;
                            }
                            else
                            {
                                LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKCU\\{1}\\{2}!", lvalue, geo.Name, REGVAL_LOCATION_FOR_COMPANION_BETA_RS4));
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("Unexpect null value of HKCU\\" + geo.Name + "\\" + REGVAL_LOCATION_FOR_COMPANION_BETA_RS4 + "!");
                        }
                        geo.Close();
                    }

                    geo = rk.OpenSubKey(REGKEY_LOCATION_OF_ENTERPRISE_RS4);
                    if (geo != null)
                    {
                        strEnterpriseRS = REGKEY_LOCATION_OF_ENTERPRISE_RS4;
                        lvalue = geo.GetValue(REGVAL_LOCATION_FOR_ENTERPRISE_RS4);
                        if (lvalue != null)
                        {
                            if (Enum.TryParse(lvalue.ToString(), true, out lp))
                            {
                                lpEnterprise = lp;
                            }
                            else
                            {
                                LogUtil.Logger.Info(String.Format("Unexpect value {0} of HKCU\\{1}\\{2}!", lvalue, geo.Name, REGVAL_LOCATION_FOR_ENTERPRISE_RS4));
                            }
                        }
                        else
                        {
                            LogUtil.Logger.Info("Unexpect null value of HKCU\\" + geo.Name + "\\" + REGVAL_LOCATION_FOR_ENTERPRISE_RS4 + "!");
                        }
                        geo.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged; the partly filled tuple is still returned
                // below.
                LogUtil.Logger.Error("location permission Exception: " + e.Message);
            }

            // The items are in this order: system, current user, companion, beta, enterprise, so
            // callers read them as Item1 through Item5.
            return Tuple.Create(lpSystem, lpCU, lpCompanion, lpBeta, lpEnterprise);
        }
    }
}
