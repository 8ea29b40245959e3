/*
 * Decides which of two installed applications should be preferred for toasts, using package
 * checks, uninstall registry keys and the device's region code. IsVantageFirst combines
 * IsVantageInstalled, IsBaiyingInstalled and GetRegionCode, and IsBaiyingInstalled in turn relies
 * on IsExistedUninstallRegKey. IsEquals and IsContains are case-insensitive string helpers.
 */
using SmartInteractAddin.ContractHandlers.EyeCareMode.Utils;
using System;
using System.Globalization;
using System.Linq;
using Windows.System.UserProfile;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;

namespace DeviceSettingsHeartbeatAddin.Toast
{
    public class CommonToastFunc
    {
        /// <summary>
        /// Two forms of the same package identifier are checked, the plain one and one ending in
        /// !App, and either counts as installed.
        /// </summary>
        private const string BaiyingAppPfn = "E046963F.EvritraBaiYing_k1h2ywk1493x8";
        private const string BaiyingAppPfn2 = "E046963F.EvritraBaiYing_k1h2ywk1493x8!App";

        // 百应产品除了DaaS组件 都需要增加注册表判断

        // 23年Ideapad系列搭载的百应组，Daas组件 - c2p         <- Daas机型白名单类
        private const string BaiyingRegDaas = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB001}_is1";

        // 23年Ideapad个人系列搭载的百应组件信息 - c000         <- 移动机型白名单类
        private const string BaiyingRegMobile = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB002}_is1";
        // 23年Ideapad系列预装型号所搭载的百应组件信息 - c000           <- 预装机型白名单类
        private const string BaiyingRegPreload = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB000}_is1";

        //官网版本 - c000
        private const string BaiyingRegOfficial = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{8465B8DC-186B-4A1E-BFE2-AECE1E9BB5A9}_is1";

        // VantageAppPfn is not available in ToastPlugin any more, so use InstallChecker.IsPackageInstalled(VantageFamilyName)
        public static bool IsVantageInstalled()
        {
            return InstallationChecker.IsPackageInstalled(InstallationChecker.VantageFamilyName)
                || InstallationChecker.IsPackageInstalled(InstallationChecker.VantageBetaFamilyName);
        }

        /// <summary>
        /// Returns true as soon as one check succeeds, testing in the order written: the two
        /// package names, then the four uninstall keys. Any exception makes it return false, and
        /// only a completed check is logged.
        /// </summary>
        public static bool IsBaiyingInstalled()
        {
            try
            {
                //目前分类：
                //1.DaaS_Aquila_21.11.29.22_003_8465B8DC-186B-4A1E-BFE2-AECE1E9BB001_is1 （Aquila = c2p）           <- Daas机型白名单类
                //2.EvritraBaiyingv2_21.20.09.01_000_8465B8DC-186B-4A1E-BFE2-AECE1E9BB000_is1       <- 预装机型白名单类
                //3.EvritraBaiying_Aquila_22.55.16.04_001_8465B8DC-186B-4A1E-BFE2-AECE1E9BB002_is1   （Aquila = c000）<- 移动机型白名单类

                var installed = InstallationChecker.IsPackageInstalled(BaiyingAppPfn)
                                     || InstallationChecker.IsPackageInstalled(BaiyingAppPfn2)
                                     || IsExistedUninstallRegKey(BaiyingRegDaas)
                                     || IsExistedUninstallRegKey(BaiyingRegMobile)
                                     || IsExistedUninstallRegKey(BaiyingRegPreload)
                                     || IsExistedUninstallRegKey(BaiyingRegOfficial);

                LogUtil.Logger.Info($"Baiying app isInstalled: {installed}");

                return installed;
            }
            catch (Exception)
            {
            }

            return false;
        }

        /// <summary>
        /// When both apps are installed the result is true outside region cn and false inside it;
        /// when only the second app is installed it is false; in every other case it is true. For
        /// example, with both installed, a region code of "CN" lowercases to "cn" and gives false.
        /// </summary>
        public static bool IsVantageFirst()
        {
            bool isVanInstall = IsVantageInstalled();
            bool isBaiyingInstalled = IsBaiyingInstalled();

            // A null or empty region code counts as outside cn, since only the exact text cn sets
            // isRoW to false.
            var regionCode = GetRegionCode()?.ToLower();
            bool isRoW = regionCode != "cn";
            bool isVanFirst = true;
            if (isVanInstall && isBaiyingInstalled)
            {
                isVanFirst = isRoW;
            }
            else if (!isVanInstall && isBaiyingInstalled) // Use toBy only bying installed
            {
                isVanFirst = false;
            }

            LogUtil.Logger.Info($"VantageInstalled ={isVanInstall}, BaiyingInstalled ={isBaiyingInstalled}, isRoW ={isRoW}, isVanFirst={isVanFirst}");
            return isVanFirst;
        }

        /// <summary>
        /// 是否相等（不区分大小写）
        /// </summary>
        public static bool IsEquals(string a, string b)
        {
            // Two nulls compare equal, and a null never equals a non-null string.
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// 是否包含（不区分大小写）
        /// </summary>
        public static bool IsContains(string a, string b)
        {
            // Either argument being blank gives false, even when both are blank; otherwise both
            // are lowercased with the current culture, so IsContains("Hello", "ELL") is true.
            if (!string.IsNullOrWhiteSpace(a) && !string.IsNullOrWhiteSpace(b))
            {
                var f = a.ToLower();
                var t = b.ToLower();
                return f.Contains(t);
            }

            return false;
        }

        /// <summary>
        /// Checks only that the key opens under HKLM through the 32-bit registry view; a blank path
        /// or any exception gives false.
        /// </summary>
        private static bool IsExistedUninstallRegKey(string strUninstallRegKey)
        {
            bool isInstalled = false;
            try
            {
                if (string.IsNullOrWhiteSpace(strUninstallRegKey))
                {
                    return isInstalled;
                }

                using (Microsoft.Win32.RegistryKey baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32))
                {
                    using (Microsoft.Win32.RegistryKey readKey = baseKey.OpenSubKey(strUninstallRegKey))
                    {
                        if (readKey != null)
                        {
                            isInstalled = true;
                            readKey.Close();
                        }
                    }

                    baseKey.Close();
                }
            }
            catch (Exception)
            {
            }

            return isInstalled;
        }

        /// <summary>
        /// Tries three sources in order and keeps the first non-blank one: the device's current
        /// geo, the Windows home geographic region, then the two-letter code of the first
        /// specific-culture region whose English name contains the current region's. On an
        /// exception it returns whatever value was last assigned, which may be blank.
        /// </summary>
        private static string GetRegionCode()
        {
            string reginCode = string.Empty;
            try
            {
                reginCode = Device.Os.CurrentGeo;

                if (string.IsNullOrWhiteSpace(reginCode))
                {
                    reginCode = GlobalizationPreferences.HomeGeographicRegion;

                    if (string.IsNullOrWhiteSpace(reginCode))
                    {
                        var regionList = CultureInfo.GetCultures(System.Globalization.CultureTypes.SpecificCultures).Select(x => new System.Globalization.RegionInfo(x.Name));
                        string currentRegion = RegionInfo.CurrentRegion.EnglishName;
                        var regionInfo = regionList.FirstOrDefault(region => region.EnglishName.Contains(currentRegion));
                        reginCode = regionInfo.TwoLetterISORegionName;
                    }
                }
            }
            catch (Exception)
            {
            }
            return reginCode;
        }
    }
}
