using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin.PayloadTypes
{
    /// <summary>
    /// The hypothesis values the System Update add-in reads; each "true" or "false".
    /// </summary>
    public class HypothesisGroups : Serialization<HypothesisGroups>
    {
        public string SupportSystemUpdate { get; set; }
        public string CancelUpdateDueToDND { get; set; }
        public string LE_CancelUpdateDueToDND { get; set; }
        public string Baiying_CancelUpdateDueToDND { get; set; }
        public string LDO_CancelUpdateDueToDND { get; set; }
    }
}
