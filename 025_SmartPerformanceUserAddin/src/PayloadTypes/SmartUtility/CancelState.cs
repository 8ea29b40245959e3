/*
 * String values for the outcome of a cancel request. TaskNotRunning maps to "noTaskRunning", whose
 * word order differs from the constant's name.
 */
namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public static class CancelState
    {
        public const string Success = "success";
        public const string StopSDKFailed = "stopSdkFailed";
        public const string Exception = "exception";
        public const string Cancelling = "cancelling";
        public const string NoCancelTask = "noCancelTask";
        public const string TaskNotRunning = "noTaskRunning";
        public const string TaskFinished = "taskFinished";
    }
}
