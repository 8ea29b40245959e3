/*
 * Decides whether the privacy protection feature should be hidden on this machine. It reads the
 * SMBIOS machine type code and checks it against the "MTCode" blacklist entries in the
 * "PrivacyProtection" cloud setting. Any failure along the way counts as blocked.
 */
using System;
using System.Linq;
using Evritra.ImController.Contracts.SystemManagement.SmartGesture;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.LogUtil;

namespace SmartInteractAddin.ContractHandlers.PrivacyProtection
{
    public class PrivacyProtectionHelper
    {
        public static Boolean IsBlockPrivacyProtectionShow()
        {
            Boolean blockPrivacyProtetionShow = false;
            try
            {
                string MT = Evritra.VantageService.Utilities.DeviceInformation.Device.Smbios.Mt;
                Logger.Info("IsBlockPrivacyProtectionShow MT CODE is " + MT);
                // The setting is a JSON string that is deserialized into PrivacyProtectionList.
                var config = AddinEnvironment.CloudSettings["PrivacyProtection"];
                var settings = JsonConvert.DeserializeObject<PrivacyProtectionList>(config);
                // With no blacklist, nothing is blocked and the method returns false.
                if (settings.PrivacyProtectionBlackList != null)
                {
                    Logger.Info("IsBlockPrivacyProtectionShow settings.BlackList is not null");
                    foreach (var item in settings.PrivacyProtectionBlackList)
                    {
                        if (item.Filter == "MTCode")
                        {
                            Logger.Info("IsBlockPrivacyProtectionShow Filter == MTCode");
                            // The match ignores case under the current culture; the first matching
                            // entry ends the search.
                            if (item.Set.Contains(MT, StringComparer.CurrentCultureIgnoreCase))
                            {
                                blockPrivacyProtetionShow = true;
                                Logger.Info("IsBlockPrivacyProtectionShow MT CODE matched");
                                break;
                            }
                        }
                    }

                }
                return blockPrivacyProtetionShow;
            }
            catch (Exception e)
            {
                Logger.Error("IsBlockPrivacyProtectionShow failed:" + e.Message);
                return true;
            }
        }
    }
}
