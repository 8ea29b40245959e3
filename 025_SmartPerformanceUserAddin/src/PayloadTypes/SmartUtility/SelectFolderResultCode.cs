/*
 * Folder selection outcomes: Ok is 0, Drive is 5, and UnknownError is fixed at 10.
 */
namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public enum SelectFolderResultCode
    {
        Ok,
        Cancelled,
        Exclude,
        Empty,
        SymbolLink,
        Drive,
        UnknownError = 10
    }
}
