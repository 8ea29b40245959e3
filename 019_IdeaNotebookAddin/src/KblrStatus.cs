namespace IdeaNotebookAddin
{
    /// <summary>
    /// KBLR status outputs (bit 0 is the success flag).
    /// The driver's own numbers are not in this tree: success flag plus the stored choice.
    /// </summary>
    public enum KblrStatus : uint
    {
        IsTmp = 0x01,
        IsSave = 0x03
    }
}
