/*
 * Maps each auto-launch setting enum value to the string key of a cloud setting, then reads that
 * setting from the add-in environment. Any failure is logged as a warning and becomes null,
 * including an enum value that has no key in the map. Callers therefore get null both when no
 * settings are loaded and when the lookup throws.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using TalviRio.AutoLaunch.Service;

namespace TalviRio.AutoLaunch.Service
{
    public class AutoLaunchSettingsProvider : IAutoLaunchSettingsProvider
    {
        /// <summary>
        /// Holds one entry per setting, and every key but the event privilege key shares one
        /// prefix. An enum value added without an entry here makes the indexer below throw
        /// KeyNotFoundException, which is caught and logged.
        /// </summary>
        private Dictionary<AutoLaunchSettingsEnum, string> settingsKey = new Dictionary<AutoLaunchSettingsEnum, string>()
        {
            { AutoLaunchSettingsEnum.AutoLaunchEnabled           , "TalviRio.AutoLaunchVantage.IsEnabled" },
            { AutoLaunchSettingsEnum.ChancePercentage            , "TalviRio.AutoLaunchVantage.ChancePercentage" },
            { AutoLaunchSettingsEnum.TargetedCountries           , "TalviRio.AutoLaunchVantage.TargetedCountries" },
            { AutoLaunchSettingsEnum.ExcludedCountries           , "TalviRio.AutoLaunchVantage.ExcludedCountries" },
            { AutoLaunchSettingsEnum.TargetedLanguages           , "TalviRio.AutoLaunchVantage.TargetedLanguages" },
            { AutoLaunchSettingsEnum.ExcludedLanguages           , "TalviRio.AutoLaunchVantage.ExcludedLanguages" },
            { AutoLaunchSettingsEnum.TargetedThemes              , "TalviRio.AutoLaunchVantage.TargetedThemes" },
            { AutoLaunchSettingsEnum.ExcludedThemes              , "TalviRio.AutoLaunchVantage.ExcludedThemes" },
            { AutoLaunchSettingsEnum.TimeToShow                  , "TalviRio.AutoLaunchVantage.TimeToShow" },
            { AutoLaunchSettingsEnum.ImControllerEventPrivilege  , "ImController.Privilege.ReceiveEvents" },
            { AutoLaunchSettingsEnum.SpecialDaysToShow           , "TalviRio.AutoLaunchVantage.SpecialDaysToShow" },
            { AutoLaunchSettingsEnum.NewWindowsMinVersion        , "TalviRio.AutoLaunchVantage.NewWindowsMinVersion" }
        };

        public string GetSetting(AutoLaunchSettingsEnum settingKey)
        {
            try
            {
                var settings = AddinEnvironment.CloudSettings;
                // With no cloud settings loaded, control falls through to return null without
                // logging anything.
                if (settings != null)
                {
                    var settingKeyString = this.settingsKey[settingKey];
                    return settings[settingKeyString];
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(string.Format("GetSettings for key {0} failed for exception: {1}", settingKey, ex.Message));
            }

            return null;
        }
    }
}
