/*
 * Carries the full JSON record of one manual for Newtonsoft.Json. It has the same four keys as
 * Manual, plus operating systems and categories as string arrays, and title, summary, body,
 * version, size, file type and URL as strings. Being internal, it is visible only within its
 * assembly.
 */
namespace TalviRio.SupportDocs.Services.ManualAgents
{
    using System;
    using Newtonsoft.Json;

    internal class ManualDetail
    {
        [JsonProperty("ID")]
        public string Id;

        [JsonProperty("Type")]
        public string Type;

        [JsonProperty("Released")]
        public string Released;

        [JsonProperty("Updated")]
        public string Updated;

        [JsonProperty("OperatingSystems")]
        public string[] OperatingSystems;

        [JsonProperty("Categories")]
        public string[] Categories;

        [JsonProperty("Title")]
        public string Title;

        [JsonProperty("Summary")]
        public string Summary;

        [JsonProperty("Body")]
        public string Body;

        [JsonProperty("Version")]
        public string Version;

        [JsonProperty("Size")]
        public string Size;

        [JsonProperty("FileType")]
        public string FileType;

        [JsonProperty("URL")]
        public string URL;
    }
}
