using System;
using System.Collections.Generic;

namespace UsageReminder.Model
{
    public class Notification
    {
        public string Id { get; set; }
        public Dictionary<string, string> Resources { get; set; }
        /// <summary>Run by ToastMessageSender once the messaging add-in has taken the toast.</summary>
        public Action Queued { get; set; }
        public Notification() { }
        public Notification(string Id, string text, Dictionary<string, string> Substitution)
        {
            this.Id = Id;
        }
    }
}
