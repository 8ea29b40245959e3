using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin.PayloadTypes
{
    /// <summary>
    /// A request sent over RPC to another add-in: contract, command and JSON payload.
    /// </summary>
    public class CalcRequest : Serialization<CalcRequest>
    {
        public string Contract { get; set; }
        public string Command { get; set; }
        public string Payload { get; set; }
    }
}
