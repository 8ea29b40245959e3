namespace Evritra.Messaging.Desktop.Ui.ViewModel.Messaging
{
    /// <summary>
    /// The SLRecs outcome sent to the companion app plugin as the UIResult parameter.
    /// </summary>
    public enum UIResult
    {
        OfferAccepted,
        OfferDeclined,
        UIDismissedByUser,
        UIDismissedByTimeout
    }
}
