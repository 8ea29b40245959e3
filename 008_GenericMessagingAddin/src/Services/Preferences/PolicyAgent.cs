/*
 * Reads enterprise group-policy registry values and turns them into one messaging preference per
 * configured category for a calling app. GetAppCategoryPoliciesAsync picks one of two registry
 * locations from the app ID. It then loads the category list from the config agent and builds a
 * CategoryGetPreference for each category. An empty list comes back whenever the app ID, the
 * policy key or the category list is missing. Registry access goes through a RegistrySystem
 * created in the constructor, so only the config agent is supplied by the caller.
 */
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Shared.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services.Preferences
{
    public class PolicyAgent : IPolicyAgent
    {
        /// <summary>
        /// The {0} placeholder takes the app ID. For example, app "Foo" reads
        /// HKEY_LOCAL_MACHINE\Software\Policies\Evritra\Foo\Messaging. The field is public and not
        /// readonly, so any code can reassign it.
        /// </summary>
        public static string PrivacyPolicyRegistryKey = @"HKEY_LOCAL_MACHINE\Software\Policies\Evritra\{0}\Messaging";

        /// <summary>
        /// Registry value used by legacy Vantage to disable all Apps at Enterprise level.
        /// </summary>
        private static readonly string DisableAllValueName = "DisableAll";

        /// <summary>
        /// Registry value used by Commercial Vantage to disable microsoft toast notifications at Enterprise level.
        /// </summary>
        private static readonly string CommercialDisableAllValueName = "TurnOffToastMessage";

        /// <summary>
        /// Package ID of Commercial Vantage Addin. Used to send/receive notifications to/from
        /// </summary>
        private static readonly string CommercialVantageAssociation = "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        private readonly IConfigAgent _configAgent;
        private readonly IContainerSystem _registryAgent;

        /// <summary>
        /// Fixed key for the Commercial Vantage branch. Unlike PrivacyPolicyRegistryKey it has no
        /// app placeholder, and it sits under the WOW6432Node path.
        /// </summary>
        private static string commercialGroupPolicyRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Policies\Evritra\Commercial Vantage";

        public PolicyAgent(IConfigAgent configAgent)
        {
            _configAgent = configAgent;
            // The registry reader is created here rather than injected, so callers cannot
            // substitute it.
            _registryAgent = new RegistrySystem();
        }

        /// <summary>
        /// Gets the list of category policies and its values set for a particular app. Current registry locations for
        /// Vantage and commercial vantage notificatins are different so they are considered separately here.
        /// </summary>
        /// <param name="appId">App ID of calling app.</param>
        public async Task<List<CategoryGetPreference>> GetAppCategoryPoliciesAsync(string appId)
        {
            List<CategoryGetPreference> categoryPreferenceList = new List<CategoryGetPreference>();

            // Commercial Vantage and Vantage both call this.
            // if is Commercial Vantage
            if (!string.IsNullOrEmpty(appId) && CommercialVantageAssociation.Equals(appId, StringComparison.InvariantCultureIgnoreCase))
            {
                // check if there is entries

                var messagingRegistryKey = _registryAgent.LoadContainer(commercialGroupPolicyRegistryKey);
                // A missing policy key means no policy is read, so the method returns an empty
                // list before it loads any configuration.
                if (messagingRegistryKey == null)
                {
                    return categoryPreferenceList;
                }

                var addin = await _configAgent.GetConfigurationAsync();

                // Without configured categories there is nothing to report, so the result stays
                // empty.
                if (addin == null || addin.CategoryList == null || !addin.CategoryList.Any())
                {
                    return categoryPreferenceList;
                }

                var categoryNamesDictionary = addin.CategoryList.ToList();

                // If the TurnOffToastMessage value is absent, the null-conditional call yields
                // null and the preference stays NotSet.
                int? disableAll = messagingRegistryKey.GetValue(CommercialDisableAllValueName)?.GetValueAsInt();

                Preference prefValue = Preference.NotSet;
                if (disableAll.HasValue)
                {
                    // A single value covers every category. A value of 1 gives Disabled, and any
                    // other number, such as 0 or 2, gives Enabled.
                    prefValue = disableAll == 1 ? Preference.Disabled :
                                                  Preference.Enabled;
                }

                // Every category receives the same preference, and IsManaged is not set in this
                // branch.
                foreach (var category in categoryNamesDictionary)
                {
                    CategoryGetPreference categoryPreference = new CategoryGetPreference
                    {
                        CategoryId = category.CategoryId,
                        Value = prefValue
                    };

                    categoryPreferenceList.Add(categoryPreference);
                }
            }
            else
            {
                // A null, empty or whitespace ID stops here, before it can be formatted into the
                // key path.
                if (string.IsNullOrWhiteSpace(appId))
                {
                    return categoryPreferenceList;
                }

                var messagingRegistryKey = _registryAgent.LoadContainer(string.Format(PrivacyPolicyRegistryKey, appId));
                if (messagingRegistryKey == null)
                {
                    return categoryPreferenceList;
                }

                var addin = await _configAgent.GetConfigurationAsync();

                if (addin == null || addin.CategoryList == null || !addin.CategoryList.Any())
                {
                    return categoryPreferenceList;
                }

                var categoryNamesDictionary = addin.CategoryList.ToList();

                // A DisableAll value of 1 overrides every per-category value. A null value or any
                // other number falls through to reading each category on its own.
                int? value = messagingRegistryKey.GetValue(PolicyAgent.DisableAllValueName)?.GetValueAsInt();
                if (value == 1)
                {
                    foreach (var category in categoryNamesDictionary)
                    {
                        CategoryGetPreference categoryPreference = new CategoryGetPreference
                        {
                            CategoryId = category.CategoryId,
                            Value = Preference.Disabled
                        };

                        categoryPreferenceList.Add(categoryPreference);
                    }
                }
                else
                {
                    foreach (var category in categoryNamesDictionary)
                    {
                        CategoryGetPreference categoryPreference = new CategoryGetPreference
                        {
                            CategoryId = category.CategoryId,
                            Value = Preference.NotSet
                        };

                        // Each category's CategoryId is used as the registry value name under the
                        // app's Messaging key.
                        var categorySetting = messagingRegistryKey.GetValue(category.CategoryId);
                        if (categorySetting != null)
                        {
                            // For example, a value of 1 gives Disabled, a value of 0 gives
                            // Enabled, and an absent value leaves the category at NotSet.
                            categoryPreference.Value = categorySetting.GetValueAsInt() == 1 ? Preference.Disabled :
                                                       Preference.Enabled;
                            // IsManaged becomes true only for categories that have their own
                            // registry value. NotSet entries and the DisableAll path leave it
                            // unset.
                            categoryPreference.IsManaged = true;
                        }

                        categoryPreferenceList.Add(categoryPreference);
                    }
                }
            }

            // Both branches add one entry per configured category, in the order of CategoryList.
            return categoryPreferenceList;
        }
    }
}
