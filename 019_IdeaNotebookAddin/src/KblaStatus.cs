namespace IdeaNotebookAddin
{
    /// <summary>
    /// KBLA status outputs (bit 0 is the success flag).
    /// The driver's own numbers are not in this tree: success flag plus the stored choice.
    /// </summary>
    public enum KblaStatus : uint
    {
        IsAutoDim = 0x01,
        IsAlwaysOn = 0x03
    }
}
