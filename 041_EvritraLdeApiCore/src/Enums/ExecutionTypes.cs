namespace Evritra.LdeApi.Core.Enums
{
    /// <summary>
    /// Represents execution types
    /// </summary>
    public enum ExecutionTypes
    {
        /// <summary>
        /// Starting diagnostic test execution
        /// </summary>
        DiagnosticStart,
        /// <summary>
        /// Finishing diagnostic test execution
        /// </summary>
        DiagnosticFinish,
        /// <summary>
        /// Execution start enum value
        /// </summary>
        ExecutionStart,
        /// <summary>
        /// Execution finish enum value
        /// </summary>
        ExecutionFinish,
        /// <summary>
        /// Test finish enum value
        /// </summary>
        TestFinish,
        /// <summary>
        /// Test message enum value
        /// </summary>
        TestMessage,
        /// <summary>
        /// Test progress enum value
        /// </summary>
        TestProgress,
        /// <summary>
        /// Test start enum value
        /// </summary>
        TestStart,

        /// <summary>
        /// Tool group start enum value
        /// </summary>
        ToolGroupStart,
        /// <summary>
        /// Tool group finish enum value
        /// </summary>
        ToolGroupFinish,
        /// <summary>
        /// Tool finish enum value
        /// </summary>
        ToolFinish,
        /// <summary>
        /// Tool start enum value
        /// </summary>
        ToolStart,
        /// <summary>
        /// Tool message enum value
        /// </summary>
        ToolMessage,
        /// <summary>
        /// Tool progress enum value
        /// </summary>
        ToolProgress,
        /// <summary>
        /// Tool percentage complete enum value
        /// </summary>
        ToolPercentageComplete,
        // The messages of the bad sector recovery tool
        DeviceTypes,
        StartupTimestamp,
        Result,
        PercentageComplete,
        CompleteMessageString,
        Time,
        // The older names of a test's result, its progress and the end of the run
        TEST = TestFinish,
        PROGRESS = TestProgress,
        TASK = ExecutionFinish
    }
}
