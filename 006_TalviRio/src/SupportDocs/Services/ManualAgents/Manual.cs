/*
 * Holds one manual's ID, type, and released and updated values as strings, bound to the JSON keys
 * named in its attributes by Newtonsoft.Json.
 */
namespace TalviRio.SupportDocs.Services.ManualAgents
{
    using System;
    using Newtonsoft.Json;

    public class Manual
    {
        [JsonProperty("ID")]
        public string Id;

        [JsonProperty("Type")]
        public string Type;

        [JsonProperty("Released")]
        public string Released;

        [JsonProperty("Updated")]
        public string Updated;
    }
}
