namespace IdeaNotebookAddin
{
    /// <summary>
    /// Inputs of the KBLA control code (backlight auto-dim).
    /// The driver's own numbers are not in this tree: the values are written in the same get/set pattern as KBLC.
    /// </summary>
    public enum KblaInput : uint
    {
        KBLA_GET_CAPABILITY = 0x01,
        KBLA_GET_STATUS = 0x02,
        KBLA_SET_AUTODIM = 0x03,
        KBLA_SET_ALWAYSON = 0x10003
    }
}
