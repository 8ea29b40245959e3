using System.Collections.Generic;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.Messaging.Delivery;

namespace Evritra.Messaging.Desktop.Agent.Model
{
    /// <summary>
    /// The texts, links and options of one page of an SLRecs pop-up.
    /// </summary>
    public class Page
    {
        public string Header { get; set; }
        public string Description { get; set; }
        public string DescriptionTwo { get; set; }
        public string HyperlinkDescriptionText { get; set; }
        public string HyperlinkDescriptionAddress { get; set; }
        public string HyperlinkOneText { get; set; }
        public string HyperlinkOneAddress { get; set; }
        public string HyperlinkTwoText { get; set; }
        public string HyperlinkTwoAddress { get; set; }
        public string HyperlinkThreeText { get; set; }
        public string HyperlinkThreeAddress { get; set; }
        public string CheckBoxText { get; set; }
        public string CheckBoxAccompanyingText { get; set; }
        public List<Option> OptionList { get; set; }
    }
}
