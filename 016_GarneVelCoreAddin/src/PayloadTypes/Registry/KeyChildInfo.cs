/*
 * Payload types for the registry key-children get and set commands. Both the get response and the
 * set request hold an array of KeyList, each naming a location and its children, and each child
 * has a registry value kind, a name and a value held as a string.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using RegistryKind = Evritra.VantageService.Utilities.RegistryUtil.RegistryValueType;

namespace GarneVel.CoreAddin.PayloadTypes.Registry
{
    public sealed class KeyChild
    {
        [JsonProperty("type")] public RegistryKind Type { get; set; }

        [JsonProperty("name")] public String Name { get; set; }

        [JsonProperty("value")] public String Value { get; set; }
    }

    public sealed class KeyList
    {
        [JsonProperty("location")] public String Location { get; set; }

        /// <summary>
        /// Value is always carried as a string here, whatever registry value kind Type gives.
        /// </summary>
        [JsonProperty("keyChildren")] public KeyChild[] KeyChildren { get; set; }
    }

    // [payload]:get command response payload type
    public sealed class KeyChildrenResponse : Serialization<KeyChildrenResponse>
    {
        /// <summary>
        /// Same shape as KeyChildrenRequest, but a separate type so each command has its own
        /// payload class.
        /// </summary>
        [JsonProperty("keyList")] public KeyList[] KeyList { get; set; }
    }

    // [payload]:set command request payload type
    public sealed class KeyChildrenRequest : Serialization<KeyChildrenRequest>
    {
        [JsonProperty("keyList")] public KeyList[] KeyList { get; set; }
    }
}
