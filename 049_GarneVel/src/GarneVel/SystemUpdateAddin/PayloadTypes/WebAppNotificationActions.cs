using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin.PayloadTypes
{
    /// <summary>
    /// What a click on the notification and on its buttons does.
    /// </summary>
    public class WebAppNotificationActions : Serialization<WebAppNotificationActions>
    {
        public WebAppNotificationAction Body { get; set; }
        public List<WebAppNotificationAction> Buttons { get; set; }
    }
}
