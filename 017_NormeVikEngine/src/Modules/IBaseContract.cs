using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.DataTypes;
using NormeVik.Engine.Services;
using System;
using System.Threading.Tasks;

namespace NormeVik.Engine.Modules
{
    /// <summary>
    /// This interface defines all the supported contracts of HardwareScan desktop API.
    /// </summary>
    public interface IBaseContract
    {
        /// <summary>
        /// Name of the contract.
        /// This is to be used by clients whenever they have to send Request using SendRequestSync or SendRequestAsync.
        /// </summary>
        string ContractName { get; }

        /// <summary>
        /// Set Final Response to null
        /// </summary>
        void ClearFinalResponse();

        /// <summary>
        /// Create Cancellation Token Source that would be used for Scan
        /// </summary>
        void CreateCurrentCancellationTokenSource();

        /// <summary>
        /// This Contract doesn't take any parameters.
        /// </summary>
        /// <param name="request">No parameters.</param>
        /// 
        /// <returns>
        /// If SUCCESS
        /// Return Json
        /// {
        ///  "ErrorCode": 0
        ///  "Data": "READY",
        ///  "Response": // Same response as GetScanInformation
        /// }
        /// 
        /// If FAILURE
        /// Return Json
        /// {
        ///  "ErrorCode": 10001,
        ///  "Data": "UNKNOWN",
        ///  "Response": null
        /// }
        /// </returns>
        Task<string> GetStatus(string request);

        /// <summary>
        /// This Contract doesn't take any parameters.
        /// This Contract is used to check whether any components are compatible by running Driver Query.
        /// 
        /// This takes no input parameters.
        /// </summary>
        /// <param name="request">No parameters.</param>
        /// 
        /// <returns>
        /// If SUCCESS
        /// Return Json
        /// {
        ///  "ErrorCode": 0
        ///  "Response":
        ///  {
        ///   "IsDriverQueryValid": true,
        ///   "IsMachineDriverSupported": true,
        ///   "IsMachineTypeAcceptable": true,
        ///   "IsOperatingSystemAcceptable": true,
        ///   "IsOsVersionAcceptable": true,
        ///   "IsMicrophoneAvailable": true,
        ///   "IsScannerInstalled": true,
        ///   "IsWakeOnWanSupported": false
        ///  }
        /// }
        ///
        /// If FAILURE 
        /// Returns Json 
        /// {
        ///  "ErrorCode": -1,
        ///  "Data": message,
        ///  "Response": {}
        /// }
        /// </returns>
        Task<string> GetPreScanInformation(string request);

        /// <summary>
        /// This contract takes input as list of components and does the scan on the component.
        /// </summary>
        /// <param name="request">Takes Json of the DoScanRequest</param>
        /// <param name="intermediateResponseFunction">contains Response json</param> 
        /// <param name="cliConfig">CLI Parameters</param> 
        /// <returns>
        /// If SUCCESS
        /// Return Json 
        /// {
        ///  "ErrorCode": 0,
        ///  "ErrorDescription": null,
        ///  "Data": [
        ///   {
        ///    "ComponentType": "Battery",
        ///    "TestType": "QuickTest",
        ///    "Status": "Passed",
        ///    "ErrorCode": 0,
        ///    "ErrorDescription": null,
        ///    "ProcessingStatus": "Completed",
        ///    "TestGuid": "&lt;component's unique id&gt;",
        ///    "FaultCodes": {
        ///      "Add": [],
        ///      "Remove": [],
        ///      "Delete": []
        ///    }
        ///   }
        ///  ]
        /// }
        /// or
        /// If FAILURE 
        /// Returns Json 
        /// {
        ///  "ErrorCode": -1,
        ///  "Data": message,
        ///  "Response": {}
        /// }
        /// </returns>
        Task<string> DoScan(string request, Action<Response> intermediateResponseFunction, CLIConfig cliConfig);

        /// <summary>
        /// This Contract doesn't take any parameters.
        /// This contract returns the version of the API.
        /// 
        /// This takes no input parameters.
        /// </summary>
        /// <returns>
        /// Return Json 
        /// {
        ///  "ErrorCode": 0,
        ///  "ErrorDescription": null,
        ///  "Data": "1.0.0.2" //api version
        /// }
        /// </returns>
        string GetContractVersion();

        /// <summary>
        /// This contract returns the status of cancellation request of scan. 
        /// </summary>
        /// <returns>
        /// Return Json 
        /// {
        ///  "ErrorCode": 0,
        ///  "ErrorDescription": null
        /// }
        /// </returns>
        string CancelScan(bool saveScanResult);

        /// <summary>
        /// This check the prerequisites and returns Devices which can be recoverable bad sectors.
        /// that includes temperature check, product check and will do the diskLDE scan to get devices which can be recoverable bad sectors.
        /// </summary>
        Tuple<int, string> GetDevicesRecoverBadSectors();

        /// <summary>
        /// This contract takes input as list of components and run CDRT on the component.
        /// </summary>
        /// <param name="request">Takes Json of the RecoverBadSectorsRequest</param>
        /// <param name="intermediateResponseFunction">contains Response json</param>
        /// <returns>
        /// RecoverBadSectorsResponse
        /// </returns>
        Task<string> DoRecoverBadSectors(string request, Action<Response> intermediateResponseFunction);

        /// <summary>
        /// This contract takes input as list of components and run CDRT on the component.
        /// </summary>
        /// <param name="recoverBadSectorsRequest">Takes Json of the RecoverBadSectorsRequest</param>
        /// <param name="partialResponseFunction">contains Response json</param>
        /// <returns>
        /// RecoverBadSectorsResponse
        /// </returns>
        Task<DoRecoverBadSectorsResponse> StartRecoverBadSector(RecoverBadSectorsRequest recoverBadSectorsRequest, Action<DoRecoverBadSectorsResponse> partialResponseFunction);
    }
}
