using System.Runtime.CompilerServices;

namespace SUMessageBox
{
    public enum Win32DialogResult
    {
        /// <summary>
        /// Use for timer expiration
        /// </summary>
        Close = -3,

        /// <summary>
        /// Use when clicking OK or YES
        /// </summary>
        OK_YES = -4,

        /// <summary>
        /// Use when clicking NO or Cancel
        /// </summary>
        NO_Cancel = -5,

        /// <summary>
        /// Use when do not disturb mode is detected
        /// </summary>
        CanceledForDND = -7,

        /// <summary>
        /// Use for exceptions on the messageBox showing
        /// </summary>
        UnExpected = -6,

        /// <summary>
        /// Use when clicking Later
        /// </summary>
        Later = -8,

        /// <summary>
        /// Use for timeout
        /// </summary>
        Timeout_Later = -9,

        /// <summary>
        /// Use for timeout
        /// </summary>
        Timeout_Cancel = -10,

        /// <summary>
        /// Use for Badge Complete Success
        /// </summary>
        Badge_Success = -11,

        /// <summary>
        /// Use for Badge Complete Failure
        /// </summary>
        Badge_Failure = -12,

        OK = OK_YES,
        Cancel = NO_Cancel,
        Yes = OK_YES,
        No = NO_Cancel,
        YesNo = -13,
        OkCancel = -14,
        YesNoCancel = -15,
        ManualClose = -16,
        PopupFail = -17,
        ReSchedule = -18,
        No_DelayDefering = -19,
        No_Update_UACRejectorCallBrick = -20,
        StartServiceAppFailNeedShowAgain = -21,
        VantageNotRunAndStartFailAndNeedShowAgain = -22,
        OS_DN_SupportedPopup_NoShowConfirm = -23,
        NeedShowAgainForAddNtfAndLostConnectWithVantageMMF = -24,
    }
}
