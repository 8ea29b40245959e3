namespace IdeaNotebookAddin
{
    /// <summary>
    /// Inputs of the KBLC control code (keyboard backlight level).
    /// The driver's own numbers are not in this tree: the set values follow the pattern of the known four-level ones (0x32 get, 0x33 | level << 16 set), by one step less per level count.
    /// </summary>
    public enum KblcInput : uint
    {
        KBLC_CAP = 0x01,
        KBLC_External_GET_STATUS = 0x12,
        KBLC_External_SET_DARK = 0x13,
        KBLC_External_SET_LIGHT = 0x10013,
        KBLC_External_GET_DLH_STATUS = 0x22,
        KBLC_External_SET_DIM = 0x23,
        KBLC_External_SET_BRIGHT = 0x10023,
        KBLC_External_SET_HIGH = 0x20023,
        KBLC_External_SET_MEDIUM = 0x30033
    }
}
