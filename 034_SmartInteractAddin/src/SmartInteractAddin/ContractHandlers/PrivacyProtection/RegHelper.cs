/*
 * Registry access for privacy protection. It reads and writes int values under the add-in's own
 * key in HKEY_CURRENT_USER, and it reads the sensor type and feature switches from the HPD
 * parameters key of the SmartSense service in HKEY_LOCAL_MACHINE. Whenever a key is missing,
 * nothing is written, and reads leave their defaults in place.
 */
using System;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.LogUtil;
using SmartInteractAddin.PayloadTypes.PrivacyProtection;

namespace SmartInteractAddin.ContractHandlers.PrivacyProtection
{
    public class RegHelper
    {
        /// <summary>
        /// Writes regValue as an int under the name regKey. The key is opened writable and never
        /// created, so a missing key means the write is silently skipped. Exceptions are logged and
        /// not rethrown.
        /// </summary>
        public static void UpdateRegValue(string regKey, int regValue)
        {
            try
            {
                using (RegistryKey rkPrivacyRoot = Registry.CurrentUser.OpenSubKey(@"Software\Evritra\VantageService\AddinData\SmartInteractAddin\PrivacyProtection", true))
                {
                    if (rkPrivacyRoot != null)
                    {
                        rkPrivacyRoot.SetValue(regKey, regValue);
                        rkPrivacyRoot.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("UpdateRegValue exception: " + e.Message);
            }
        }

        /// <summary>
        /// Returns 0 when the key or the value is missing. The cast to int throws if the stored
        /// value is not an int, and that exception is not caught here.
        /// </summary>
        public static int ReadRegVal(string regKey)
        {
            int ret = 0;

            using (RegistryKey rkPrivacyRoot = Registry.CurrentUser.OpenSubKey(@"Software\Evritra\VantageService\AddinData\SmartInteractAddin\PrivacyProtection"))
            {
                if (rkPrivacyRoot != null)
                {
                    ret = (int)rkPrivacyRoot.GetValue(regKey, 0);
                    rkPrivacyRoot.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the "SensorType" value, or 0 when the HPD key or the value is missing.
        /// </summary>
        public static int ReadCVDSPTypeRegVal()
        {
            int ret = 0;

            using (RegistryKey rkHPD = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SmartSense\Parameters\HPD"))
            {
                if (rkHPD != null)
                {
                    ret = (int)rkHPD.GetValue("SensorType", 0);
                    rkHPD.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// Reads the six feature values using the same names that SetSettings accepts. Each missing
        /// value becomes 0. If the HPD key itself is missing, every ref argument keeps the value it
        /// came in with.
        /// </summary>
        public static void GetFeatureCapabilityAndStatusFromReg(ref int privacyProtectionStatus, ref int antiPeepingStatus, ref int privacyAlertStatus, ref int privacyAlertSnooze, ref int screenBlurStatus, ref int privateLoginStatus)
        {
            using (RegistryKey rkHPD = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\SmartSense\Parameters\HPD"))
            {
                if (rkHPD != null)
                {
                    privacyProtectionStatus = (int)rkHPD.GetValue(PrivacyProtectionContractConstants.key_PrivacyProtection, 0);
                    antiPeepingStatus = (int)rkHPD.GetValue(PrivacyProtectionContractConstants.key_AntiPeeping, 0);
                    privacyAlertStatus = (int)rkHPD.GetValue(PrivacyProtectionContractConstants.key_PrivacyAlert, 0);
                    privacyAlertSnooze = (int)rkHPD.GetValue(PrivacyProtectionContractConstants.key_PrivacyAlertSnooze, 0);
                    screenBlurStatus = (int)rkHPD.GetValue(PrivacyProtectionContractConstants.key_ScreenBlur, 0);
                    privateLoginStatus = (int)rkHPD.GetValue(PrivacyProtectionContractConstants.key_PrivateLogin, 0);

                    rkHPD.Close();
                }
            }
        }
    }
}
