/*
 * Shared enumerations for modes, scenarios, toast kinds, editions, error codes and distance and
 * sensitivity levels. Several enums carry explicit numeric values, so the stored or exchanged
 * numbers must not be renumbered.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace BrivoRix.Common
{
    /// <summary>
    /// Serialized as camel-cased names rather than numbers, for example SsidFencing becomes
    /// "ssidFencing".
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum SmartModesFeature
    {
        AutoPromptVPN = 7,
        Focus = 8,
        DistractingDomains = 9,
        SsidFencing = 10,
        All = int.MaxValue
    }

    /// <summary>
    /// Eco is pinned to 0 and the next four follow implicitly, so Wellness is 4.
    /// </summary>
    public enum AdaptiveMode
    {
        Eco=0,
        Focus,
        Meet,
        Shield,
        Wellness,
        All = int.MaxValue
    }

    /// <summary>
    /// Implicit members continue from the previous explicit value: Learning 4, Gaming 5, Media 6,
    /// then Meeting jumps to 8 and Creative is 9.
    /// </summary>
    public enum SmartScenario
    {
        Common=3,
        Learning,
        Gaming,
        Media,
        Meeting = 8,
        Creative
    }

    public enum SmartModesToastType
    {
        OnBoarding,
        BatteryLow,
        SsidFencing
    }

    public enum VantageType
    {
        Consumer,
        Commercial,
        Baiying
    }

    /// <summary>
    /// Backed by long so values above the int range stay representable.
    /// </summary>
    public enum EvritraViewErrorType : long
    {
        // ERROR_SUCCESS
        Ok = 0,
        ServiceNotRunning = 1722,
        // Base for error from EvritraView Service
        EvritraViewServiceBaseCode = 10000,
        // Base for error from Aware code
        AwareBaseCode = 50000,
        // Camera shutter close detection
        CameraShutterDetection = 50001,
        // Captured Image is dark
        CapturedImageDark = 50002,
        // Camera Permission Issue
        CameraPermission = 50020,
        AwareNotRunning = 1000000,
    };

    public enum Distance
    {
        /// <summary>
        /// Each member's value equals the number in its name.
        /// </summary>
        Thirty = 30,
        Fifty = 50,
        Seventy = 70,
        Ninty = 90,
    }

    public enum Sensitivity
    {
        /// <summary>
        /// Each member's value equals the number in its name.
        /// </summary>
        Ten = 10,
        Thirty = 30,
        Sixty = 60,
        Ninty = 90,
    }
}
