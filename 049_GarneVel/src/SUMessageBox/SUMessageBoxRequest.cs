using Evritra.VantageService.Utilities.SerializeUtil;

namespace SUMessageBox
{
    /// <summary>
    /// What the message box program shows: texts, buttons, restart count-down and an optional
    /// request it passes on to the app.
    /// </summary>
    public class SUMessageBoxRequest : Serialization<SUMessageBoxRequest>
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Warning { get; set; }
        public bool RightToLeft { get; set; }
        public string CompanyName { get; set; }
        public string CompanyLogoName { get; set; }
        public string AccCloseName { get; set; }
        public string AccCompanyLogoName { get; set; }
        public bool CancelInDND { get; set; }
        public bool AutoClose { get; set; }
        public string PrimaryButton { get; set; }
        public string SecondaryButton { get; set; }
        public string ThirdButton { get; set; }
        public bool IsCloseBtnVisible { get; set; } = true;
        public string RestartTimerStartTime { get; set; }
        public string CountDownText { get; set; }
        public ValueSet AppServiceRequest { get; set; }
    }
}
