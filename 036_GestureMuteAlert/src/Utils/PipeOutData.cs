/*
 * Defines the one-byte commands the server sends back to the client over the named pipe, numbered
 * 0x00 to 0x09 without gaps, each paired with a Description text.
 */
using System.ComponentModel;

namespace GestureMuteAlert.Utils
{
    /// <summary>
    /// Named pipe communication -- Outbound command from server to client
    /// </summary>
    public enum PipeOutData : byte
    {
        [Description("CancelButton")] Cancel = 0x00,
        [Description("ConfirmButton")] Confirm = 0x01,
        [Description("Timeout")] TimeOut = 0x02,
        [Description("GoToSettings")] GoToSettings = 0x03,
        [Description("PermissionLearnMore")] PermissionLearnMore = 0x04,
        [Description("PermissionDismiss")] PermissionDismiss = 0x05,
        [Description("PermissionSettings")] PermissionSettings = 0x06,
        [Description("PermissionClose")] PermissionClose = 0x07,
        /// <summary>
        /// Default and Error sit last, after the dialog button results and the permission dialog
        /// results.
        /// </summary>
        [Description("Default")] Default = 0x08,
        [Description("Error")] Error = 0x09
    }
}
