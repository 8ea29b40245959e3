/*
 * Looks up a localized string by app id and string id in the localization list of the add-in
 * configuration, preferring the machine's locale and falling back to English. The single instance
 * resolves the config and machine information agents from InstanceContainer when it is
 * constructed, so both must be registered before the first GetInstance call. The locale and the
 * configuration are each fetched on the first call that needs them and cached in fields, so later
 * calls never see a change to either.
 */
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services
{
    /// <summary>
    /// Loads strings
    /// </summary>
    public class StringLoader : IStringLoader
    {
        private static readonly Lazy<StringLoader> Instance = new Lazy<StringLoader>(() => new StringLoader());

        private readonly IConfigAgent _configAgent;
        private readonly IMachineInformationAgent _machineInfoAgent;

        /// <summary>
        /// Cached after the first successful fetch and never reloaded.
        /// </summary>
        private AddinConfiguration _config;
        private string _locale;

        private StringLoader()
        {
            var instanceContainer = InstanceContainer.GetInstance();
            _configAgent = instanceContainer.Resolve<IConfigAgent>();
            _machineInfoAgent = instanceContainer.Resolve<IMachineInformationAgent>();
        }

        public static StringLoader GetInstance()
        {
            return Instance.Value;
        }

        public async Task<string> GetStringAsync(string appId, string id)
        {
            string result = string.Empty;

            // "en" is used when machine information is null or its Locale is blank.
            if (string.IsNullOrWhiteSpace(_locale))
            {
                _locale = "en";
                MachineInformation machineInfo = _machineInfoAgent.GetSystemInformation();
                if (!string.IsNullOrWhiteSpace(machineInfo?.Locale))
                {
                    _locale = machineInfo.Locale;
                }
            }

            // Configuration is loaded once and cached; an empty or missing localization list
            // returns an empty string on every call.
            if (_config == null)
            {
                _config = await _configAgent.GetConfigurationAsync();
            }

            if (!(_config?.LocalizationList != null && _config.LocalizationList.Any()))
            {
                return result;
            }

            // AppId, Lang and Id are all compared with exact case, and entries without an AppId
            // are skipped. With no match, FirstOrDefault gives null, not an empty string.
            result = _config.LocalizationList.Where(x => !string.IsNullOrEmpty(x.AppId) && x.AppId == appId && x.Lang == _locale && x.Id == id)
                .Select(s => s.Data).FirstOrDefault();

            // Fall back to English if there is no matching locale
            if (string.IsNullOrWhiteSpace(result) && !_locale.Equals("en", StringComparison.InvariantCultureIgnoreCase))
            {
                // Unlike the first lookup, this one compares Lang to "en" ignoring case. For
                // example, locale "de" with no "de" entry returns the matching "en" entry.
                result = _config.LocalizationList.Where(x => !string.IsNullOrEmpty(x.AppId) && x.AppId == appId && x.Lang.Equals("en", StringComparison.InvariantCultureIgnoreCase) && x.Id == id)
                    .Select(s => s.Data).FirstOrDefault();
            }

            // Can be null when neither the locale nor English has a matching entry.
            return result;
        }
    }
}
