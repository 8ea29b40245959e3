using System;
using System.Collections.Generic;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery;

namespace Evritra.Messaging.Desktop.Agent.Model
{
    /// <summary>
    /// A message as the SLRecs pop-up windows show it: a title and up to two pages.
    /// </summary>
    public class SLRecsMessage
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public Page PageOne { get; set; }
        public Page PageTwo { get; set; }
        public List<Option> PageOneOptionList { get; set; }
        public List<Option> PageTwoOptionList { get; set; }
        public string FriendlyName { get; set; }
        public string AppId { get; set; }
        public string SessionId { get; set; }
    }
}
