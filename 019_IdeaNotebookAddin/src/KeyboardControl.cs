namespace IdeaNotebookAddin
{
    /// <summary>
    /// Status bits and set inputs of the old keyboard control code.
    /// The driver's own numbers are not in this tree: status bits are distinct flags; the set inputs lie beside the get-status input 0x02.
    /// </summary>
    public enum KeyboardControl : uint
    {
        KEYBOARD_CONTROL_BACKLIGHT = 0x00000001,
        KEYBOARD_CONTROL_FN_LOCK = 0x00000002,
        KEYBOARD_CONTROL_PRIME_KEY_REVERSE = 0x00000004,
        KEYBOARD_CONTROL_BACKLIGHT_OFF = 0x00000008,
        KEYBOARD_CONTROL_BACKLIGHT_ON = 0x00000009,
        KEYBOARD_CONTROL_FN_LOCK_OFF = 0x0000000A,
        KEYBOARD_CONTROL_FN_LOCK_ON = 0x0000000B
    }
}
