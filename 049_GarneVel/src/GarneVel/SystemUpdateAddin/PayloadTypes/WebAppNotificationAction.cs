using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin.PayloadTypes
{
    /// <summary>
    /// One notification action: caption, kind (protocol or background) and its parameter.
    /// </summary>
    public class WebAppNotificationAction : Serialization<WebAppNotificationAction>
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string Param { get; set; }
    }
}
