using System;
using System.Collections.Generic;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery;

namespace Evritra.Messaging.Desktop.Agent.Model
{
    /// <summary>
    /// A message as the generic desktop pop-up window shows it.
    /// </summary>
    public class DesktopMessage
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Header { get; set; }
        public string Subheader { get; set; }
        public string Description { get; set; }
        public List<Option> OptionList { get; set; }
        public List<TextResource> LocalizationList { get; set; }
        public string LearnMoreDescription { get; set; }
        public string FriendlyName { get; set; }
        public string AppId { get; set; }
        public string SessionId { get; set; }

        public class TextResource
        {
        }
    }
}
