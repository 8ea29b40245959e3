/*
 * Declares enumerations for keyboard machine types, supported layouts, mic-mute options and
 * user-defined key types and actions.
 */
namespace ThinkKBDAddin.PayloadTypes
{
    public enum KBDMachineType
    {
        GrafEvo,
        Lark,
        Valkyrie,
        CS16Standard,
        CS20Standard,
        Retro,
        Mulan,
        Other
    }

    public enum SupportedKeyboardLayout
    {
        Standered,
        Belgium,
        French,
        French_Canadian,
        German,
        Italian,
        Spanish,
        Turkish_F
    };

    public enum MicMuteOptionEnum
    {
        DEFAULT = 0,
        ALL
    }

    public enum UserDefinedKeyTypeEnum
    {
        USER_DEFINED_KEY = 0,
        USER_DEFINED_KEY_CTRL,
        USER_DEFINED_KEY_ALT,
        USER_DEFINED_KEY_SHIFT,
        /// <summary>
        /// MAX equals 4, the number of key types declared before it.
        /// </summary>
        MAX
    }

    public enum UserDefinedKeyOptionEnum
    {
        /// <summary>
        /// NONE is -1 so the real options start at zero and MAX equals 4, their count.
        /// </summary>
        NONE = -1,
        LAUNCH_APPLICATION_FILE = 0,
        OPEN_WEB,
        SEND_KEY_SEQUENCE,
        INPUT_TEXT,
        MAX
    }
}
