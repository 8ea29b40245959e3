/*
 * Decides whether gesture features apply on this machine. UIInstallCheck looks for an installed UI
 * package through the Windows PackageManager, applying a version rule to one family name, and
 * falls back to an install location in the 32-bit registry view. IsDeviceMatch reads the SMBIOS
 * family and MT code and compares them with lists from the cloud settings to set three 0/1 support
 * flags. Three model checks compare the family with fixed names so the agent can zero some
 * statuses. Each public method catches its own exceptions and returns false or leaves the flags as
 * already set.
 */
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using Windows.ApplicationModel;
using Windows.Management.Deployment;
using Microsoft.Win32;
using Evritra.VantageService.Utilities;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;
using System.Security.AccessControl;

namespace SmartInteractAddin.ContractHandlers.SmartGesture
{
    public class SmartGestureHelper
    {
        /// <summary>
        /// Package family name given to UIInstallCheck; when the argument equals it, the version
        /// rule applies.
        /// </summary>
        public static string VantageFamilyName = "E046963F.EvritraCompanion_k1h2ywk1493x8";
        /// <summary>
        /// Members are listed in native order and numbered from 0, so their values match the Win32
        /// enumeration only while that order is kept.
        /// </summary>
        private enum WTS_INFO_CLASS
        {
            WTSInitialProgram,
            WTSApplicationName,
            WTSWorkingDirectory,
            WTSOEMId,
            WTSSessionId,
            WTSUserName,
            WTSWinStationName,
            WTSDomainName,
            WTSConnectState,
            WTSClientBuildNumber,
            WTSClientName,
            WTSClientDirectory,
            WTSClientProductId,
            WTSClientHardwareId,
            WTSClientAddress,
            WTSClientDisplay,
            WTSClientProtocolType,
            WTSIdleTime,
            WTSLogonTime,
            WTSIncomingBytes,
            WTSOutgoingBytes,
            WTSIncomingFrames,
            WTSOutgoingFrames,
            WTSClientInfo,
            WTSSessionInfo,
            WTSSessionInfoEx,
            WTSConfigInfo,
            WTSValidationInfo,
            WTSSessionAddressV4,
            WTSIsRemoteSession
        }


        /// <summary>
        /// Starts at 1 so the values match the Win32 numbering of account types.
        /// </summary>
        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        }
        /// <summary>
        /// Restricts the DLL search to the system directory.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll")]
        static extern uint WTSGetActiveConsoleSessionId();
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("Wtsapi32.dll")]
        static extern bool WTSQuerySessionInformation(
            IntPtr hServer, int sessionId, WTS_INFO_CLASS wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);
        const int NOERROR = 0;
        const int ERRORINSUFFICIENTBUFFER = 122;        //(0x7A)
        const int ERRORINVALIDFLAGS = 1004;

        /// <summary>
        /// cbSid and cchReferencedDomainName are in/out sizes; when a buffer is too small the call
        /// fails with error 122 and reports the size needed.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool LookupAccountName(
        string lpSystemName,
        string lpAccountName,
        [MarshalAs(UnmanagedType.LPArray)]
            Byte[] sid,
        ref uint cbSid,
        StringBuilder referencedDomainName,
        ref uint cchReferencedDomainName,
        out SID_NAME_USE peUse
        );
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = false)]
        static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// The string returned through ptrSid is allocated by the system and must be released with
        /// LocalFree.
        /// </summary>
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("advapi32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool ConvertSidToStringSid([MarshalAs(UnmanagedType.LPArray)] Byte[] pSID, out IntPtr ptrSid);
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        [DllImport("kernel32.dll")]
        static extern IntPtr LocalFree(IntPtr hMem);
        /// <summary>
        /// For any name other than VantageFamilyName, the first package with OK status returns
        /// true. For that name, only versions with major 10 to 20 and minor at least 2202, or
        /// 0.0.0, pass: 10.2203 passes, while 10.2201, 9.5000 and 21.3000 fail. With no passing
        /// package, a non-empty installLocation in the registry returns true.
        /// </summary>
        public static bool UIInstallCheck(string packageName)
        {
            try
            {
                var pm = new PackageManager();
                // An empty user security identifier asks for packages of the current user.
                IEnumerable<Package> packages = pm.FindPackagesForUser(string.Empty, packageName);
                foreach (var p in packages)
                {
                    // Packages with any status problem are skipped.
                    if (p.Status.VerifyIsOK())
                    {
                        Logger.Info(string.Format("Current UI version: {0}.{1}.{2}",
                            p.Id.Version.Major, p.Id.Version.Minor, p.Id.Version.Build));
                        if(string.Compare(packageName, VantageFamilyName) == 0)
                        {
                            ushort major = p.Id.Version.Major;
                            ushort minor = p.Id.Version.Minor;
                            if(major >= 10 && major <= 20 && minor >= 2202)
                            {
                                return true;
                            }
                            // Accepts a 0.0.0 version whatever its revision number.
                            if (major == 0 && minor == 0 && p.Id.Version.Build == 0)
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }

                // The 32-bit view means a 64-bit system reads the WOW6432Node branch; the explicit
                // Close calls only release the keys earlier than the using blocks would.
                using (var difsPath = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                {
                    if (difsPath != null)
                    {
                        using (var evritraKey = difsPath.OpenSubKey(@"SOFTWARE\Evritra\Baiying"))
                        {
                            if (evritraKey != null)
                            {
                                // A value that is not a string throws on the cast, is caught
                                // below, and the method returns false.
                                string setup = (string)evritraKey.GetValue("installLocation", string.Empty);
                                if (setup != string.Empty)
                                {
                                    evritraKey.Close();
                                    difsPath.Close();
                                    Logger.Info(string.Format("baiying is installed"));
                                    return true;
                                }
                                evritraKey.Close();
                            }
                        }
                        difsPath.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Info("UIInstallCheck failed:" + ex.Message);
            }
            return false;
        }

        public static bool IsYB9()
        {
            try
            {
                string family = Device.Smbios.Family;
                string[] yb9List = { "Yoga Book 9 13IRU8", "Yoga Book 9 13IMU9" };
                // Enumerable.Contains uses default string equality, so the family must match one
                // name exactly, including case.
                return yb9List.Contains(family);
            }
            catch(Exception ex)
            {
                Logger.Error("is yb9: " + ex.Message);
            }
            return false;
        }

        public static bool IsEINKBook()
        {
            try
            {
                string family = Device.Smbios.Family;
                string einkBook = "ThinkBook Plus G4 IRU";
                // Ordinal, case-sensitive comparison with the single family name.
                return string.Equals(einkBook, family);
            }
            catch(Exception ex)
            {
                Logger.Error("is eink book: " + ex.Message);
            }
            return false;
        }

        public static bool IsDuet()
        {
            try
            {
                string family = Device.Smbios.Family;
                // Splits the comma-joined string and requires an exact, case-sensitive match with
                // one of the listed family names.
                string duetList = "IdeaPad Duet 3 11IAN8,IdeaPad Duet 5 12IRU8";
                return duetList.Split(',').Contains(family);
            }
            catch
            {
            }
            // Unlike the other model checks, the catch above logs nothing; any failure simply
            // yields false.
            return false;
        }

        /// <summary>
        /// Only ever sets flags to 0 or 1 and otherwise keeps the values passed in. The lists are
        /// processed in order: common, touchpad-only, touchscreen-only, tof. A thrown exception
        /// (missing setting, bad JSON, null list object, invalid regex) is logged and leaves
        /// whatever was set before it.
        /// </summary>
        public static void IsDeviceMatch(ref int touchpadsupport, ref int touchscreensupport, ref int tofsupport)
        {
            try
            {
                string family = Device.Smbios.Family;
                string mt = Device.Smbios.Mt;
                Logger.Info("Family name is " + family + ", mtcode: " + mt);

                // A null deserialization result makes the next line throw, so the flags stay as
                // passed in.
                SGWhiteList list = JsonConvert.DeserializeObject<SGWhiteList>(
                    AddinEnvironment.CloudSettings["SmartGesture"]);
                if(list.TouchCommonList != null)
                {
                    // Entries are checked in order; FamilyName entries never stop the loop, while
                    // an MTCode or BlackList match does. Example: [FamilyName matches, BlackList
                    // has mt] sets the flags to 1, then 0; [BlackList has mt, FamilyName] stops at
                    // the blacklist, and the family is never checked.
                    foreach(var i in list.TouchCommonList)
                    {
                        if(i.Filter == "FamilyName")
                        {
                            // Family entries are regex patterns, matched case-insensitively and
                            // unanchored, so a pattern matches any family that contains it; null
                            // patterns are skipped.
                            var regionContryList = i.Set.AsEnumerable();
                            bool ret = regionContryList.Any(regex => {
                                if(regex != null)
                                {
                                    var reg = new Regex(regex,
                                        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
                                    return reg.IsMatch(family);
                                }
                                return false; });
                            if (ret)
                            {
                                touchpadsupport = 1;
                                touchscreensupport = 1;
                                Logger.Info("family name matched");
                            }
                            else
                            {
                                // A miss does not clear flags set by an earlier entry.
                                Logger.Info("family name not matched");
                            }
                        }
                        else if(i.Filter == "MTCode")
                        {
                            // MT codes must match a whole entry, ignoring case under the current
                            // culture.
                            if(i.Set.Contains(mt, StringComparer.CurrentCultureIgnoreCase))
                            {
                                touchpadsupport = 1;
                                touchscreensupport = 1;
                                Logger.Info("mt code matched");
                                break;
                            }
                        }
                        else if(i.Filter == "BlackList")
                        {
                            if(i.Set.Contains(mt, StringComparer.CurrentCultureIgnoreCase))
                            {
                                touchpadsupport = 0;
                                touchscreensupport = 0;
                                Logger.Info("mt code is in black list");
                                break;
                            }
                        }
                    }
                }

                // Entries here are plain names compared without regex, and the first match ends
                // the loop. This list only turns touchpad on, so an MT code blacklisted above can
                // still get touchpad support here.
                if(list.TouchpadOnlyList != null)
                {
                    foreach (var i in list.TouchpadOnlyList)
                    {
                        if (i.Filter == "FamilyName")
                        {
                            if (i.Set.Contains(family, StringComparer.CurrentCultureIgnoreCase))
                            {
                                touchpadsupport = 1;
                                Logger.Info("touchpad only family name matched");
                                break;
                            }
                        }
                        else if (i.Filter == "MTCode")
                        {
                            if (i.Set.Contains(mt, StringComparer.CurrentCultureIgnoreCase))
                            {
                                touchpadsupport = 1;
                                Logger.Info("touchpad only mtcode matched");
                                break;
                            }
                        }
                    }
                }
                if (list.TouchscreenOnlyList != null)
                {
                    foreach (var i in list.TouchscreenOnlyList)
                    {
                        if (i.Filter == "FamilyName")
                        {
                            if (i.Set.Contains(family, StringComparer.CurrentCultureIgnoreCase))
                            {
                                touchscreensupport = 1;
                                Logger.Info("touchscreen only family name matched");
                                break;
                            }
                        }
                        else if (i.Filter == "MTCode")
                        {
                            if (i.Set.Contains(mt, StringComparer.CurrentCultureIgnoreCase))
                            {
                                touchscreensupport = 1;
                                Logger.Info("touchscreen only mt code matched");
                                break;
                            }
                        }
                    }
                }
                // The tof flag depends only on this list; the touch blacklist does not affect it.
                if (list.TofWhiteList != null)
                {
                    foreach (var i in list.TofWhiteList)
                    {
                        if (i.Filter == "FamilyName")
                        {
                            if (i.Set.Contains(family, StringComparer.CurrentCultureIgnoreCase))
                            {
                                tofsupport = 1;
                                Logger.Info("tof family name matched");
                                break;
                            }
                        }
                        else if (i.Filter == "MTCode")
                        {
                            if (i.Set.Contains(mt, StringComparer.CurrentCultureIgnoreCase))
                            {
                                tofsupport = 1;
                                Logger.Info("tof mt code matched");
                                break;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("IsDeviceMatch failed:" + ex.Message);
            }
        }
    }
}
