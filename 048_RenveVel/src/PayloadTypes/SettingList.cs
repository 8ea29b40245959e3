/*
 * JSON wrapper around a list of Setting named SettingList; the list starts empty and is a public
 * field, not a property.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RenveVel.PayloadTypes
{
    public sealed class SettingList
    {
        [JsonProperty("SettingList")]
        public List<Setting> Settings;

        public SettingList()
        {
            Settings = new List<Setting>();
        }
    }
}
