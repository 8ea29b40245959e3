/*
 * Serializable string key/value pair, which Device uses for its infos and resources.
 */
using System;


namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public class InfoResources
    {
        public String Key { get; set; }
        public String Value { get; set; }
    }
}
