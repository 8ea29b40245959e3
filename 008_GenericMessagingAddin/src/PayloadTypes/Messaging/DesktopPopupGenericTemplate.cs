using System.Collections.Generic;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery;

namespace GenericMessagingAddin
{
    /// <summary>
    /// The template data of a generic desktop pop-up message.
    /// </summary>
    public class DesktopPopupGenericTemplate
    {
        public string Header { get; set; }
        public string Subheader { get; set; }
        public string Description { get; set; }
        public string LearnMoreDescription { get; set; }
        public List<Option> OptionList { get; set; }
    }
}
