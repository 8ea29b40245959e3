/*
 * A tool entry with parameters and a description, both null until set.
 */
using System;
using System.Collections.Generic;


namespace Evritra.LdeApi.Core.Models
{
    [Serializable]
    public class Tool : ModelCommonProperties
    {
        public IReadOnlyList<Parameter> Parameters { get; set; }
        public String Description { get; set; }
    }
}
