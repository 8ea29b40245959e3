using System;
using Microsoft.Win32;
using TalviRio.AutoLaunch.Service;
using Evritra.VantageService.Utilities;

namespace TalviRio.AutoLaunch.Service
{
    public class EvritraAdPolicyProvider : IAdPolicyProvider
    {
        private readonly string ADRegistryRoot = @"Policies\Evritra\E046963F.EvritraCompanion_k1h2ywk1493x8";

        /// <summary>
        /// Defaults to enabled. Only an existing value equal to 0 disables the policy, so a missing
        /// key, missing value or read error all leave it on.
        /// </summary>
        public bool GetAdPolicyValue(string adKey)
        {
            var isEnabled = true;

            try
            {
                object value = null;
                using (var regkey = GetRegistry())
                {
                    value = regkey?.GetValue(adKey);
                }

                // The cast assumes a DWORD value. A string or other type throws, is logged, and
                // leaves the policy enabled.
                if (value != null && (int)value == 0)
                {
                    isEnabled = false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("EvritraAdPolicyProvider.GetAdPolicyValue exception: " + ex.Message);
            }

            return isEnabled;
        }

        private RegistryKey GetRegistry()
        {
            // Both keys are opened read-only. A null at either level yields null, which
            // GetAdPolicyValue treats as enabled.
            using (var key = Registry.LocalMachine.OpenSubKey("SOFTWARE", false))
            {
                return key?.OpenSubKey(ADRegistryRoot, false);
            }
        }
    }
}
