namespace NormeVik.Core.Enums
{
    /// <summary>
    /// Outcome codes for a single test execution within a scan.
    /// </summary>
    public enum TestResultsEnums
    {
        SUCCESS,
        ABORTED,
        FAILURE,
        NOT_EXECUTED,
        NOT_IMPLEMENTED,
        NOT_SUPPORTED,
        WARNING,
        UNKNOWN,
        PASS,
        FATAL,
        NOT_SELECTED,
        NO_TEST,
        OTHER,
        CANCEL
    }
}
