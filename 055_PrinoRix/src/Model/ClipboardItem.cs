using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace PrinoRix.Model
{
    /// <summary>
    /// Serialized by name through StringEnumConverter with camel case, such as "text" and "link".
    /// </summary>
    public enum ContentType
    {
        Text,
        Link,
        Image,
        File,
    }

    /// <summary>
    /// One clipboard history entry. Id is a decimal integer string, because the handler parses it
    /// with int.Parse when sorting and assigning IDs.
    /// </summary>
    public class ClipboardItem : Serialization<ClipboardItem>
    {
        public ClipboardItem()
        {
            // New entries start unpinned. Pinned (frozen) entries are skipped when the list is
            // full and the oldest entry is replaced.
            FrozenStatus = false;
        }
        /// <summary>
        /// Unique ID in act-bar
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }
        /// <summary>
        /// content type : text, link, image, file .
        /// </summary>
        [JsonProperty("type")]
        [JsonConverter(typeof(StringEnumConverter), true)]
        public ContentType Type { get; set; }
        /// <summary>
        /// abstract information, only use in text / link type
        /// </summary>
        [JsonProperty("abstractInfo")]
        public string AbstractInfo { get; set; }
        /// <summary>
        /// Clipboard time, ticks (/10000) to millisecond
        /// </summary>
        [JsonProperty("time")]
        public long Time { get; set; }
        /// <summary>
        /// Content of clipboard
        /// Text type : ie . "This is a test!"
        /// Url type : ie . "http://VisualStudio.Microsoft.com"
        /// Image type : ie . base64 . "data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAQAAADojmN..."
        /// </summary>
        [JsonProperty("content")]
        public string Content { get; set; }
        /// <summary>
        /// SHA 256 between different type
        /// </summary>
        [JsonProperty("hash")]
        public string Hash { get; set; }

        /// <summary>
        /// Frozen status
        /// </summary>
        [JsonProperty("frozenStatus")]
        public bool FrozenStatus { get; set; }
    }
    /// <summary>
    /// Wrapper used to serialize a whole history list together with a status string.
    /// </summary>
    public class ClipboardList : Serialization<ClipboardList>
    {
        [JsonProperty("itemlist")]
        public List<ClipboardItem> ItemList { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
    }
}
