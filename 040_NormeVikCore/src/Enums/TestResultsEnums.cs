namespace NormeVik.Core.Enums
{
    /// <summary>
    /// Outcome codes for a single test execution within a scan. UNKNOWN comes first, so text that
    /// does not parse reads as UNKNOWN.
    /// </summary>
    public enum TestResultsEnums
    {
        UNKNOWN,
        SUCCESS,
        ABORTED,
        FAILURE,
        NOT_EXECUTED,
        NOT_IMPLEMENTED,
        NOT_SUPPORTED,
        WARNING,
        PASS = SUCCESS,
        FATAL = FAILURE,
        NOT_SELECTED = NOT_EXECUTED,
        NO_TEST = NOT_SUPPORTED,
        OTHER = NOT_IMPLEMENTED,
        CANCEL = ABORTED
    }
}
