namespace IdeaNotebookAddin
{
    /// <summary>
    /// Inputs of the KBLR control code (keep the backlight level over a restart).
    /// The driver's own numbers are not in this tree: the values are written in the same get/set pattern as KBLC.
    /// </summary>
    public enum KblrInput : uint
    {
        KBLR_GET_CAPABILITY = 0x01,
        KBLR_GET_STATUS = 0x02,
        KBLR_SET_TMP = 0x03,
        KBLR_SET_SAVE = 0x10003
    }
}
