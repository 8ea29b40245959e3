namespace IdeaNotebookAddin
{
    /// <summary>
    /// KBLA capability output when get and set are both supported.
    /// The driver's own numbers are not in this tree: success flag plus the capability bit.
    /// </summary>
    public enum KblaCapability : uint
    {
        SUPPORT_GET_SET = 0x03
    }
}
