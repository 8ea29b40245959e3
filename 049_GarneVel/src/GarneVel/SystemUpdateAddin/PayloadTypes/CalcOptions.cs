using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin.PayloadTypes
{
    /// <summary>
    /// Payload of the device filter's calc command: the variable to evaluate.
    /// </summary>
    public class CalcOptions : Serialization<CalcOptions>
    {
        public CalcOptions(string var)
        {
            Var = var;
        }

        [JsonProperty("var")]
        public string Var { get; set; }
    }
}
