
/*
 * Declares the power-mode contract, with availability and feature checks, and the PowerMode values
 * it reads and sets.
 */
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace BrivoRix.ContractHandlers.Eco
{
    public interface IDispatcher
    {
        bool IsAvailable();

        bool IsCreatorSupported();

        bool IsAITurboSupported();

        PowerMode GetPowerMode();

        bool SetPowerMode(PowerMode type);

    }

    /// <summary>
    /// Serialized to JSON as camel-case names, so Creator becomes "creator", not 3.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter), typeof(CamelCaseNamingStrategy))]
    public enum PowerMode
    {
        Efficiency = 0,
        Balanced = 1,
        Performance = 2,
        Creator = 3,
        Other = int.MaxValue
    }
}
