using System.ComponentModel;

namespace GestureMuteAlert.Utils
{
    /// <summary>
    /// Named pipe communication -- inbound command from client to server
    /// </summary>
    public enum PipeInData : byte
    {
        /// <summary>
        /// Notify server continue to mute
        /// </summary>
        [Description("GestureMute")]
        Mute = 0x00,
        /// <summary>
        /// Notify server continue to unmute
        /// </summary>
        [Description("GestureUnmute")]
        UnMute = 0x01,
        /// <summary>
        /// Notify server to pop up dialog
        /// </summary>
        [Description("DialogPopUp")]
        PopUp = 0x02,
        /// <summary>
        /// Notify server shut down
        /// </summary>
        [Description("AppShutDown")]
        ShutDown = 0x03,
        /// <summary>
        /// Notify server hide dialog
        /// </summary>
        [Description("DialogHide")]
        Hide = 0x04,
        /// <summary>
        /// ShowPermission and HidePermission continue the byte sequence after Hide, so their values
        /// must stay 0x05 and 0x06.
        /// </summary>
        [Description("ShowPermission")]
        ShowPermission = 0x5,
        [Description("HidePermission")]
        HidePermission = 0x06,
    }
}
