using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using GenericMessagingAddin.Services.Repositories.Preference;

namespace GenericMessagingAddin.Services.Preferences
{
    /// <summary>
    /// The user's own category choices, as stored in the preference table (IsEnabled 0 = off).
    /// </summary>
    public class UserPreferenceAgent : IUserPreferenceAgent
    {
        private readonly IMessagePreferenceAgent _preferenceAgent;

        public UserPreferenceAgent(IMessagePreferenceAgent preferenceAgent)
        {
            _preferenceAgent = preferenceAgent;
        }

        public List<CategoryGetPreference> GetAppCategoryPreferences(string appId)
        {
            var result = new List<CategoryGetPreference>();
            if (string.IsNullOrWhiteSpace(appId))
            {
                return result;
            }

            foreach (var item in _preferenceAgent.GetPreferencesByApp(appId) ?? Enumerable.Empty<PreferenceItem>())
            {
                if (result.Any(x => string.Equals(x.CategoryId, item.Type, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }
                result.Add(new CategoryGetPreference
                {
                    CategoryId = item.Type,
                    Value = item.IsEnabled == 0 ? Preference.Disabled : Preference.Enabled
                });
            }
            return result;
        }
    }
}
