using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Services.Repositories.Preference;
using GenericMessagingAddin.Shared;

namespace GenericMessagingAddin.Services.Preferences
{
    /// <summary>
    /// Joins the configured categories with group policy (which wins and marks the category managed)
    /// and the user's own choices; Set writes the user's choices.
    /// </summary>
    public class PreferencesManager : IPreferencesManager
    {
        private readonly IPolicyAgent _policyAgent;
        private readonly IUserPreferenceAgent _userPreferenceAgent;
        private readonly IMachineInformationAgent _machineInformationAgent;
        private readonly IConfigAgent _configAgent;
        private readonly IMessagePreferenceAgent _preferenceAgent;

        public PreferencesManager(IPolicyAgent policyAgent, IUserPreferenceAgent userPreferenceAgent,
            IMachineInformationAgent machineInformationAgent, IConfigAgent configAgent, IMessagePreferenceAgent preferenceAgent)
        {
            _policyAgent = policyAgent;
            _userPreferenceAgent = userPreferenceAgent;
            _machineInformationAgent = machineInformationAgent;
            _configAgent = configAgent;
            _preferenceAgent = preferenceAgent;
        }

        public Task<List<CategoryGetPreference>> GetAppCategoryValuesAsync(string appId)
        {
            return GetAppCategoryValuesAsync(appId, null);
        }

        public async Task<MessagingPreferenceGetResponse> GetMessagingPreferenceAsync(MessagingPreferenceGetRequest request)
        {
            var values = await GetAppCategoryValuesAsync(request?.AppId, request?.Lang);
            return new MessagingPreferenceGetResponse
            {
                AppPreference = new ApplicationPreference { AppId = request?.AppId, CategoryList = values.ToArray() }
            };
        }

        public async Task<MessagingPreferenceGetResponse> SetPreferenceAsync(MessagingPreferenceSetRequest request)
        {
            if (string.IsNullOrWhiteSpace(request?.AppId))
            {
                throw new ArgumentException("AppId is missing.");
            }

            foreach (var category in request.CategoryList ?? new CategorySetPreference[0])
            {
                if (string.IsNullOrWhiteSpace(category?.CategoryId) || category.Value == Preference.NotSet)
                {
                    continue;
                }
                _preferenceAgent.AddToPreference(new PreferenceItem(request.AppId, category.CategoryId,
                    category.Value == Preference.Disabled ? 0 : 1));
            }

            return await GetMessagingPreferenceAsync(new MessagingPreferenceGetRequest { AppId = request.AppId });
        }

        private async Task<List<CategoryGetPreference>> GetAppCategoryValuesAsync(string appId, string lang)
        {
            var result = new List<CategoryGetPreference>();
            AddinConfiguration config = await _configAgent.GetConfigurationAsync();
            if (config?.CategoryList == null)
            {
                return result;
            }

            if (string.IsNullOrWhiteSpace(lang))
            {
                lang = _machineInformationAgent?.GetSystemInformation()?.Locale;
            }

            var policies = await _policyAgent.GetAppCategoryPoliciesAsync(appId) ?? new List<CategoryGetPreference>();
            var userValues = _userPreferenceAgent.GetAppCategoryPreferences(appId) ?? new List<CategoryGetPreference>();

            foreach (var category in config.CategoryList.Where(c => !string.IsNullOrWhiteSpace(c.CategoryId)))
            {
                var item = new CategoryGetPreference
                {
                    CategoryId = category.CategoryId,
                    Value = Preference.NotSet,
                    DisplayName = GetLocalizedString(config, appId, lang, category.CategoryId),
                    DisplayDescription = GetLocalizedString(config, appId, lang, category.CategoryId + "Description")
                };

                var policy = policies.FirstOrDefault(p => string.Equals(p.CategoryId, category.CategoryId, StringComparison.OrdinalIgnoreCase));
                var user = userValues.FirstOrDefault(p => string.Equals(p.CategoryId, category.CategoryId, StringComparison.OrdinalIgnoreCase));
                if (policy != null && policy.Value != Preference.NotSet)
                {
                    item.Value = policy.Value;
                    item.IsManaged = true;
                }
                else if (user != null)
                {
                    item.Value = user.Value;
                }
                result.Add(item);
            }

            LogUtil.Logger.Info($"PreferencesManager: {result.Count} categories for app {appId}");
            return result;
        }

        private static string GetLocalizedString(AddinConfiguration config, string appId, string lang, string id)
        {
            var candidates = config.LocalizationList?.Where(x => x.Id == id && (string.IsNullOrEmpty(x.AppId) || x.AppId == appId)).ToList()
                ?? new List<AddinConfiguration.LocalizationItem>();
            var match = candidates.FirstOrDefault(x => string.Equals(x.Lang, lang, StringComparison.OrdinalIgnoreCase))
                ?? candidates.FirstOrDefault(x => string.Equals(x.Lang, "en", StringComparison.OrdinalIgnoreCase));
            return match?.Data;
        }
    }
}
