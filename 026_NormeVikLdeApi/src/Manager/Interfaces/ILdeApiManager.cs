using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evritra.LdeApi.Core.Enums;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Models;

namespace NormeVik.LdeApi.Manager.Interfaces
{
    /// <summary>
    /// The operations the add-in uses to drive the scan engine: scanning, recovering bad sectors,
    /// reading results and logs, and changing settings.
    /// </summary>
    public interface ILdeApiManager
    {
        /// <summary>
        /// Retrieves a list of the hardware that can be scanned by the LDE.
        /// </summary>
        /// <returns>A task containing the items to scan.</returns>
        Task<ItemsToScanResponse> LdeApiGetItemsToScan(List<string> filteredModules);

        /// <summary>
        /// Retrieves a list of the hardware that can be recovered by the LDE.
        /// </summary>
        /// <returns>A task containing the devices that can be recovered.</returns>
        Task<ItemsToScanResponse> LdeApiGetDevicesRecoverBadSectors();

        /// <summary>
        /// Execute the LDE in a separate thread.
        /// </summary>
        /// <param name="doScanRequest">Object containing information needed for the LDE execution.</param>
        /// <param name="addinCallback">Callback to be executed as the LDE runs.</param>
        /// <returns>A task indicating if the LDE is running.</returns>
        Task<DoScanResponse> LdeApiDoScan(DoScanRequest doScanRequest, Action<DoScanResponse> addinCallback);

        /// <summary>
        /// Get the time when the latest log was recorded. It will check both
        /// available log directories.
        /// </summary>
        /// <returns>DateTime of the latest log created.</returns>
        Task<DateTime?> GetLastLogStartTime();

        /// <summary>
        /// Cancel ongoing LDE execution.
        /// </summary>
        void LdeApiCancelScan();

        /// <summary>
        /// Execute the LDE in a separate thread to recover bad sector test.
        /// </summary>
        /// <param name="recoverBadSectorsRequest">Object containing information needed for the LDE recover bad sector execution.</param>
        /// <param name="recoverBadSectorsResponse">Callback to be executed as the LDE recover bad sectors.</param>
        /// <returns>A task indicating if the LDE recover bad sectors is running.</returns>
        Task<DoRecoverBadSectorsResponse> LdeApiDoRecoverBadSectors(RecoverBadSectorsRequest recoverBadSectorsRequest, Action<DoRecoverBadSectorsResponse> recoverBadSectorsResponse);

        /// <summary>
        /// Retrieves the results from the last execution of the LDE.
        /// </summary>
        /// <returns>Object containing the last execution results.</returns>
        Task<PreviousResults> LdeApiGetPreviousResults(string lastScanDate);

        /// <summary>
        /// Retrieves the results from the the last <paramref name="numberOfLogs"/> executions of the LDE.
        /// </summary>
        /// <returns>List of Objects containing the last execution results or empty is none found.</returns>
        Task<List<PreviousResults>> LdeApiGetMultiplePreviousResults(int numberOfLogs);

        /// <summary>
        /// Retrieves the log from the last execution of the LDE.
        /// </summary>
        /// <returns>Object containing the results from the last execution of tlde log.</returns>
        Task<ScanLog> LdeApiGetScanLog(string lastScanDate);

        /// <summary>
        /// Indicates if the LDE is running.
        /// </summary>
        /// <returns>A task indicating if the LDE is running.</returns>
        Task<bool> LdeApiGetStatus();

        /// <summary>
        /// Retrieve the estimated time the test will take to run.
        /// </summary>
        /// <param name="doScanRequest">Parameters from the last scan.</param>
        /// <returns>A task containing the estimated time model.</returns>
        Task<EstimatedTimeModel> GetEstimatedTimes(DoScanRequest doScanRequest);

        /// <summary>
        /// Update the widget settings of the LDE.
        /// </summary>
        /// <param name="theme">The theme for the UI.</param>
        /// <returns>A task representing the update.</returns>
        Task UpdateWidgetSettings(string theme);

        /// <summary>
        /// Launches Executable Thermal Tool.
        /// </summary>
        /// <param name="toolRequest"><see cref="DoThermalToolRequest"/></param>
        /// <returns>A task containing the ResultCode.</returns>
        Task<DoThermalToolResponse> DoExecutionThermalTool(DoThermalToolRequest toolRequest);
		
		/// <summary>
        /// Change to run LDE in a different server mode
        /// </summary>
        /// <param name="nextExecutionMode"><see cref="ServerInitMode"/></param>
        /// <returns></returns>
        Task ChangeServerMode(ServerInitMode? nextExecutionMode = null);
    }
}
