using Evritra.LdeApi.Core.Enums;

namespace Evritra.LdeApi.Core.Models
{
    /// <summary>
    /// A message reported by a run, tagged with the module, device and test it belongs to.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the type of the message.
        /// Example of types:
        /// - MessageTestRunWaitingForUserAction
        ///   -> result must be used, test is paused, waiting for user action.
        /// - MessageTestRunFinished
        ///   -> result must be used, test is finished.
        /// - MessageDeviceMsgTestToolBusy
        ///   -> result must not be used, test is busy with a specific process.
        /// </summary>
        public string MessageType { get; set; }

        /// <summary>
        /// Gets or sets the execution type.
        /// </summary>
        public ExecutionTypes Execution { get; set; }


        /// <summary>
        /// Gets or sets the module identifier.
        /// </summary>
        public string ModuleId { get; set; }
        /// <summary>
        /// Gets or sets the device identifier.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the test identifier.
        /// </summary>
        public string TestId { get; set; }
    }
}
