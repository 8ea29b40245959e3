using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace GarneVel.SystemUpdateAddin.PayloadTypes
{
    /// <summary>
    /// Payload of NotificationCenter Add-Notification.
    /// </summary>
    public class AddNotificationRequest : Serialization<AddNotificationRequest>
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public WebAppNotificationActions Actions { get; set; }
    }
}
