/*
 * Defines the contract and command name strings the request dispatcher matches against, plus the
 * JSON payload shapes exchanged for Smart Attention, Tcon and TconColor. Command constants built
 * with nameof equal their own identifier, while the attention commands use hyphenated strings. The
 * payload classes derive from Serialization<T> and map properties to JSON keys through
 * Newtonsoft.Json attributes. The attention command payloads nest their single field under one
 * object key.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json.Linq;

namespace SmartPanelAddin.PayloadTypes
{
    public class Contract_Tcon
    {
        public const string ContractName = "Vantage.SmartEngineTcon";
        /// <summary>
        /// nameof yields the identifier text, so this constant is "GetAbility". Renaming a constant
        /// changes the command string a client must send.
        /// </summary>
        public const string GetAbility = nameof(GetAbility);
        public const string SetDynamicOD = nameof(SetDynamicOD);
        public const string GetDynamicOD = nameof(GetDynamicOD);
        public const string SetGamutType = nameof(SetGamutType);
        public const string GetGamutType = nameof(GetGamutType);
        public const string SetShadowBoost = nameof(SetShadowBoost);
        public const string GetShadowBoost = nameof(GetShadowBoost);
        public const string SetBeyondVision = nameof(SetBeyondVision);
        public const string GetBeyondVision = nameof(GetBeyondVision);
        public const string SetDisplayMode = nameof(SetDisplayMode);
        public const string GetDisplayMode = nameof(GetDisplayMode);
        public const string Reset = nameof(Reset);

    }

    public class Contract_TconColor
    {
        public const string ContractName = "Vantage.SmartEngineTconColor";
        public const string GetAbility = nameof(GetAbility);
        public const string GetIs24H2OrLater = nameof(GetIs24H2OrLater);
        public const string GetColorManagerState = nameof(GetColorManagerState);
        public const string SetColorManagerState = nameof(SetColorManagerState);
    }

    public class Contract_BiosOD
    {
        public const string ContractName = "Vantage.SmartEngineBiosOD";
        public const string GetAbility = nameof(GetAbility);
        public const string SetODStatus = nameof(SetODStatus);
        public const string GetODStatus = nameof(GetODStatus);
    }

    public class Contract_Attention
    {
        public const string ContractName = "Vantage.SmartAttention";
        /// <summary>
        /// Unlike the other contracts, these command strings aren't derived from their identifiers,
        /// so renaming the constants leaves the wire names unchanged.
        /// </summary>
        public const string GetAttention = "Get-Attention";
        public const string SetAttentionStatus = "Set-AttentionStatus";
        public const string SetAttentionDelay = "Set-AttentionDelay";
    }

    [JsonObject]
    public class AttentionResponse : Serialization<AttentionResponse>
    {
        [JsonProperty("status")]
        public string Status { get; set; }
        /// <summary>
        /// Delay is an int here and in the delay command, but a string in AttentionDelayResponse.
        /// </summary>
        [JsonProperty("delay")]
        public int Delay { get; set; }
        [JsonProperty("available")]
        public int Available { get; set; }      
    }

    [JsonObject]
    public class AttentionStatusCmdCell : Serialization<AttentionStatusCmdCell>
    {
        [JsonProperty("status")]
        public int Status { get; set; }
    }

    [JsonObject]
    public class AttentionStatusCmd : Serialization<AttentionStatusCmd>
    {
        /// <summary>
        /// The cell is nested under the key F4010, so Status 1 serializes as
        /// {"F4010":{"status":1}}. The initializer keeps Steps non-null on a newly created object.
        /// </summary>
        [JsonProperty("F4010")]
        public AttentionStatusCmdCell Steps { get; set; } = new AttentionStatusCmdCell();
    }

    [JsonObject]
    public class AttentionStatusResponse : Serialization<AttentionStatusResponse>
    {
        /// <summary>
        /// The command cell's status is an int while this response's status is a string, so the
        /// same JSON key carries different types in each direction.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }
    }

    [JsonObject]
    public class AttentionDelayCmdCell : Serialization<AttentionDelayCmdCell>
    {
        [JsonProperty("delay")]
        public int Delay { get; set; }
    }

    [JsonObject]
    public class AttentionDelayCmd : Serialization<AttentionDelayCmd>
    {
        /// <summary>
        /// Uses the same nesting as the status command: Delay 30 serializes as
        /// {"F4010":{"delay":30}}.
        /// </summary>
        [JsonProperty("F4010")]
        public AttentionDelayCmdCell Steps { get; set; } = new AttentionDelayCmdCell();
    }

    [JsonObject]
    public class AttentionDelayResponse : Serialization<AttentionDelayResponse>
    {
        [JsonProperty("delay")]
        public string Delay { get; set; }
    }

    [JsonObject]
    public class Tcon_Init : Serialization<Tcon_Init>
    {
        /// <summary>
        /// With DefaultValueHandling.Ignore, a false flag is left out when serializing, and
        /// NullValueHandling.Ignore drops a null GamutSwitch. Example: DynamicOD true with
        /// everything else at its default serializes as {"dynamicOD":true}.
        /// </summary>
        [JsonProperty(PropertyName = "dynamicOD", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool DynamicOD { get; set; }

        [JsonProperty(PropertyName = "gamutSwitch", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> GamutSwitch { get; set; }

        [JsonProperty(PropertyName = "beyondVision", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool BeyondVision { get; set; }

        [JsonProperty(PropertyName = "shadowBoost", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool ShadowBoost { get; set; }

        [JsonProperty(PropertyName = "displayMode", DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool DisplayMode { get; set; }
    }

    [JsonObject]
    public class TconColor_GetAbility : Serialization<TconColor_GetAbility>
    {
        /// <summary>
        /// The property and its JSON key are both the lowercase ability, unlike the other members,
        /// whose capitalized names match their keys.
        /// </summary>
        [JsonProperty("ability")]
        public int ability { get; set; }
        [JsonProperty("F2003")]
        public int F2003 { get; set; }
        [JsonProperty("Webbrowsing")]
        public UInt32 Webbrowsing { get; set; }
        [JsonProperty("Photobrowsing")]
        public UInt32 Photobrowsing { get; set; }
        [JsonProperty("Gamingvideo")]
        public UInt32 Gamingvideo { get; set; }
        [JsonProperty("Factoryreset")]
        public UInt32 Factoryreset { get; set; }
        [JsonProperty("AutoColor")]
        public UInt32 AutoColor { get; set; }
    }

}
