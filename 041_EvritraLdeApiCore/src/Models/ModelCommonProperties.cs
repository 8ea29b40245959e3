/*
 * Abstract base giving derived models settable Id and Name strings.
 */
using System;

namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public abstract class ModelCommonProperties
    {
        public String Id { get; set; }
        public String Name { get; set; }
    }
}
