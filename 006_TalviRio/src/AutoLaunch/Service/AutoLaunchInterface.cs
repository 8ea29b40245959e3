/*
 * Declares the contracts that auto-launch logic is built on: a fixed set of setting keys, a brand
 * classification, and small provider interfaces for ad policy, settings, connectivity, machine
 * details, quiet time, registry values, version tracking, the welcome tutorial version and Windows
 * startup entries. Only signatures are defined here; implementations supply the behaviour.
 */
using System;

namespace TalviRio.AutoLaunch.Service
{
    /// <summary>
    /// Keys for IAutoLaunchSettingsProvider.GetSetting, which returns every setting as a string, so
    /// values such as ChancePercentage must be parsed by the caller.
    /// </summary>
    public enum AutoLaunchSettingsEnum
    {
        AutoLaunchEnabled,
        ChancePercentage,
        TargetedLanguages,
        ExcludedLanguages,
        TargetedCountries,
        ExcludedCountries,
        TargetedThemes,
        ExcludedThemes,
        TimeToShow,
        ImControllerEventPrivilege,
        SpecialDaysToShow,
        NewWindowsMinVersion,
    }

    public enum BrandType
    {
        None,
        Other,  // if brand value not found 
        Evritra,
        Think,
        Idea,
        IdeaTab,
        NecConsumer,
        NecCommercial,
        Medion
    }

    public interface IAdPolicyProvider
    {
        bool GetAdPolicyValue(string adKey);
    }

    public interface IAutoLaunchSettingsProvider
    {
        string GetSetting(AutoLaunchSettingsEnum settingKey);
    }

    public interface IInternetStatusProvider
    {
        bool IsInternetAvailable();
    }

    public interface IMachineInfoProvider
    {
        string CountryCode { get; }
        string Locale { get; }
        string UserProfile { get; }
        BrandType Brand { get; }
        string Family { get; }
        bool IsGaming { get; }
        string Mtm { get; }
        DateTimeOffset FirstRunDate { get; }
        string OsVersion { get; }
    }

    public interface IOobeAgent
    {
        bool? RequestIsQuietTime();
        bool? ReadIsQuietTimeRegistry();
    }

    /// <summary>
    /// IRegistryAgent and IWindowsStartupAgent share the same name-keyed get, set and delete shape;
    /// reads return object while writes take strings.
    /// </summary>
    public interface IRegistryAgent
    {
        object GetValue(string name);
        void SetValue(string name, string value);
        void DeleteValue(string name);
    }

    public interface IVersionProvider
    {
        string CurrentInstalledVersion { get; }
        string LastRunVersion { get; }
        void SaveLastRunVersion(string version);
    }

    public interface IWelcomeStatusAgent
    {
        string GetWelcomeTutorialVersion();
    }

    public interface IWindowsStartupAgent
    {
        void SetStartupValue(string name, string value);
        object GetStartupValue(string name);
        void DeleteStartup(string name);
    }
}
