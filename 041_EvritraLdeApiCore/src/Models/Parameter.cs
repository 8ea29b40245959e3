/*
 * Serializable pair of an Id string and a Value string.
 */
using System;

namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public class Parameter
    {
        public String Id { get; set; }
        public String Value { get; set; }
    }
}
