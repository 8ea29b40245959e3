/*
 * Gives a plain key/value Setting and a list wrapper. Value has no JsonProperty, so it keeps its
 * property name in JSON while Key is written as "key".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Evritra.Modern.Contracts.Battery.Common
{
    // Common setting class
    public class Setting
    {
        [JsonProperty("key")]
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }

        [XmlText]
        public string Value { get; set; }

        //Default Constructor

        public Setting()
        {
            Key = string.Empty;
            Value = string.Empty;
        }

        /// <summary>
        /// Sets both fields as given; nulls are kept.
        /// </summary>
        public Setting(string key, string val)
        {
            Key = key;
            Value = val;
        }
    }

    //List of generic settings list
    public class GenericSettingsList
    {
        public List<Setting> SettingList { get; set; }

        public GenericSettingsList()
        {
            SettingList = new List<Setting>();
        }

    }
}
