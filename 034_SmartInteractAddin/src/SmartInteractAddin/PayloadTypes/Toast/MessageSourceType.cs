namespace SmartInteractAddin.PayloadTypes.Toast
{
    /// <summary>
    /// Where a message comes from; kept on Message for local use only (not serialised).
    /// </summary>
    public enum MessageSourceType
    {
        Manual = 0,
        UPE = 1,
        CMS = 2,
        SLRecs = 3,
        AITrail = 4
    }
}
