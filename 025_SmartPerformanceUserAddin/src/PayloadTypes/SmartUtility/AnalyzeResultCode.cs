/*
 * Analysis outcome codes: Success is 0, the next eight count up to Expired at 8, and OtherError is
 * fixed at 10.
 */
namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public enum AnalyzeResultCode
    {
        Success,
        FolderNotExist,
        DriveNotExist,
        HasSymbolLink,
        FolderIsEmpty,
        CategoryIsEmpty,
        Stopped,
        SDKError,
        Expired,
        OtherError = 10
    }
}
