namespace Evritra.Messaging.Desktop.Agent.Model
{
    /// <summary>
    /// What became of a desktop pop-up. The generic window and the SLRecs windows name the same
    /// outcomes differently, so those names share one value.
    /// </summary>
    public enum DesktopDisplayResult
    {
        Unknown = 0,
        Displayed = 1,
        DisplayCompletion = Displayed,
        ClickedUxButton = 2,
        PositiveCompletion = ClickedUxButton,
        RequiredResult = ClickedUxButton,
        Dismissed = 3,
        NegativeCompletion = Dismissed,
        UIDismissedByUser = Dismissed,
        UIDismissedByTimeout = Dismissed,
        Canceled = 4,
        Cancellation = Canceled,
        Error = 5,
        Invalid = 6
    }
}
