using Evritra.Messaging.Desktop.Agent.Model;

namespace GenericMessagingAddin
{
    /// <summary>
    /// The template data of an SLRecs pop-up message: the title bar and its two pages.
    /// </summary>
    public class DesktopPopupSLRecsTemplate
    {
        public string TitleBar { get; set; }
        public Page PageOne { get; set; }
        public Page PageTwo { get; set; }
    }
}
