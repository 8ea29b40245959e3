/*
 * Three enums for messages from diagnostic tools: the outcome a tool reports, the kind of message
 * it sends, and a result status.
 */
namespace NormeVik.Core.DataTypes
{
    public enum ToolMessageResult
    {
        NO_ERRORS_FOUND,
        PARTITION_LOCKED,
        UNABLE_TO_UNMOUNT_DEVICE,
        SCHEDULLED_SUCCESFULLY,
        SCHEDULLED_FAILED,
        UNABLE_TO_EXECUTE,
        ABORTED,
        ERRORS_FOUND_AND_FIXED, 
        SOME_ERRORS_COULD_NOT_BE_FIXED,
        ERRORS_FOUND,
        OPERATION_ABORTED_BECAUSE_A_SYSTEM_EVENT,
        READ_OPERATION_TIMEOUT,
        WRITE_OPERATION_TIMEOUT,
        DEVICE_COMMUNICATION_FAILURE
    }

    public enum ToolMessageType
    {
        OnSectorsUpdate,
        OnDeviceFinish,
        DATA,
        StoragePreFixMessage,
        StoragePostFixMessage
    }

    /// <summary>
    /// The first nine members match the TestResultConstants codes 0 to 8; for example, FAILED is 3
    /// in both.
    /// </summary>
    public enum ToolResultsType
    {
        INVALID,
        PASSED,
        WARNING,
        FAILED,
        NOT_SUPPORTED,
        CANCELED,
        NOT_IMPLEMENTED,
        NOT_EXECUTED,
        UNKNOWN,
        SUCCESS,
        HARDWARE_FAIL,
        PASSED_WITH_WARNING,
        ABORTED,
        OutOfDiskTemporaryAreaSpace,
        SkippedMirrorPartition,
        ErrorExecutionScript,
        Scheduled,
        /// <summary>
        /// Alias of CANCELED, which is 5. A member added below this line would take 6 and share its
        /// number with NOT_IMPLEMENTED.
        /// </summary>
        Canceled = CANCELED
    }
}
