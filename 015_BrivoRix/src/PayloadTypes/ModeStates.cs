/*
 * Returns per-mode feature configurations plus optional power-mode and support information; every
 * field is nullable and omitted when null.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using BrivoRix.Common;
using BrivoRix.ContractHandlers.Eco;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BrivoRix.PayloadTypes
{
    public sealed class ModeStates : Serialization<ModeStates>
    {
        /// <summary>
        /// Outer keys are ints and inner keys are SmartModesFeature values; because JSON object
        /// keys are strings, an outer key 2 is written as "2" and parsed back to 2.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "configurations")]
        public Dictionary<int, Dictionary<SmartModesFeature, bool>> Configurations { get; set; }

        /// <summary>
        /// PowerMode and DispatcherMode both use the PowerMode type from the Eco handlers
        /// namespace, as SetPowerModeRequest does.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "powerMode")]
        public PowerMode? PowerMode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "dispatcherMode")]
        public PowerMode? DispatcherMode { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isCreatorSupported")]
        public bool? IsCreatorSupported { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore, PropertyName = "isAITurboSupported")]
        public bool? IsAITurboSupported { get; set; }
    }
}
