/*
 * Defines the one-byte parameter values carried in named pipe messages, each with a Description
 * text; checkbox states come first, then the two theme modes, then Default at 0x04.
 */
using System.ComponentModel;

namespace GestureMuteAlert.Utils
{
    /// <summary>
    /// All possible param in named pipe communication
    /// </summary>
    public enum PipeDataParam : byte
    {
        [Description("BoxUnChecked")]
        UnChecked = 0x00,
        [Description("BoxChecked")]
        Checked = 0x01,
        [Description("LightMode")]
        LightMode = 0x02,
        [Description("DarkMode")]
        DarkMode = 0x03,
        [Description("Default")]
        Default = 0x04
    }
}
