/*
 * Defines the APS settings payloads for XML and JSON. A request holds a list of SettingList
 * groups, each holding key/value Setting entries. A response holds one flat list of its own nested
 * Setting type. In XML, keys become the key attribute and values the element text, and the JSON
 * names are fixed by JsonProperty.
 */
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

using Newtonsoft.Json;


namespace Evritra.Modern.Contracts.APS
{
    /// <summary>
    /// The lists are created in the constructors, so a new request can be filled without null
    /// checks unless a caller assigns null.
    /// </summary>
    public class APSSettingsRequest
    {
        private List<SettingList> itemsField;

        public APSSettingsRequest()
        {
            this.itemsField = new List<SettingList>();
        }

        /// <summary>
        /// XmlElement with no wrapper writes each SettingList as a repeated element directly under
        /// the request.
        /// </summary>
        [JsonProperty("SettingList")]
        [XmlElement("SettingList", Form = XmlSchemaForm.Unqualified)]
        public List<SettingList> SettingList
        {
            get
            {
                return this.itemsField;
            }
            set
            {
                this.itemsField = value;
            }
        }
    }


    public class SettingList
    {
        private List<Setting> settingField;

        public SettingList()
        {
            this.settingField = new List<Setting>();
        }

        /// <summary>
        /// IsNullable = true lets XML carry a null entry as a nil element instead of dropping it.
        /// </summary>
        [JsonProperty("Setting")]
        [XmlElement("Setting", Form = XmlSchemaForm.Unqualified, IsNullable = true)]
        public List<Setting> Setting
        {
            get
            {
                return this.settingField;
            }
            set
            {
                this.settingField = value;
            }
        }
    }

    public class Setting
    {
        private string keyField;

        private string valueField;



        [JsonProperty("key")]
        [XmlAttribute("key")]
        public string Key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }

        [JsonProperty("value")]
        [XmlText]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }


    /// <summary>
    /// Unlike the request, XmlArray wraps all settings in a single SettingList element with Setting
    /// children.
    /// </summary>
    public class APSSettingsResponse
    {
        [JsonProperty("SettingList")]
        [XmlArray("SettingList")]
        [XmlArrayItem("Setting", typeof(Setting))]
        public List<Setting> SettingList { get; set; }

        public APSSettingsResponse()
        {
            SettingList = new List<Setting>();
        }

        /// <summary>
        /// This nested Setting is separate from the top-level one and defaults Value to "False",
        /// which false.ToString() produces.
        /// </summary>
        public class Setting
        {
            [JsonProperty("key")]
            [XmlAttribute("key")]
            public string Key { get; set; }
            [JsonProperty("value")]
            [XmlText]
            public string Value { get; set; }

            public Setting()
            {
                Key = string.Empty;
                Value = false.ToString();
            }
        }
    }

}
