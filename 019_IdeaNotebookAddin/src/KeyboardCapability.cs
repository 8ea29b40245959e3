using System;

namespace IdeaNotebookAddin
{
    /// <summary>
    /// Capability bits of the old keyboard control code (input 0x02, get status).
    /// The driver's own numbers are not in this tree: distinct bits above the control bits are used.
    /// </summary>
    [Flags]
    public enum KeyboardCapability : uint
    {
        SUPPORT_KBD_BACKLIGHT_CONTROL = 0x00010000,
        SUPPORT_TOP_ROW_FUNCTIONS = 0x00020000
    }
}
