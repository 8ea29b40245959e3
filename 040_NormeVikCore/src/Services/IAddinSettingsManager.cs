using System.Collections.Generic;

namespace NormeVik.Core.Services
{
    /// <summary>
    /// Stores add-in settings such as scan dates, schedule, client id and supported devices.
    /// </summary>
    public interface IAddinSettingsManager
    {
        /// <summary>
        /// Method returns the list of scandates and log counts depending on the number of logs being asked
        /// </summary>
        /// <param name="numberOfLogs">Number of logs to get GetScanDates</param>
        /// <returns>int, List of scanDates</returns>
        (int, List<string>) GetScanDates(int numberOfLogs);
        /// <summary>
        /// Method sets the LastScanDate
        /// </summary>
        void SetLastScanDate(string date);
        /// <summary>
        /// Method returns the date of the last hardware scan taken
        /// </summary>
        /// <returns>string, device setting</returns>
        string GetLastScanDate();
        /// <summary>
        /// Method returns the RBS Report value from Registry as Set by the CL
        /// </summary>
        /// <returns>string: RBS Devices Supported</returns>
        string GetRBSDevicesSupported();
        /// <summary>
        /// Method sets the RBSReport value from Registry as set by ADD-IN
        /// </summary>
        /// <param name="devicesSupported">string: RBS Devices Supported</param>
        void SetRBSDevicesSupported(string devicesSupported);
        /// <summary>
        /// Method deletes the RBSReport value from Registry as set by ADD-IN
        /// </summary>
        void ClearSavedRBSDevicesSupported();

        /// <summary>
        /// Method sets the ScanSchedule setting to the registry
        /// </summary>
        /// <param name="scanSchedule">string, Schedule for Autoscan</param>
        void SetScanSchedule(string scanSchedule);
        /// <summary>
        /// Method returns the ScanSchedule setting from the registry
        /// </summary>
        /// <returns>string, device setting</returns>
        string GetScanSchedule();
        /// <summary>
        /// Methods sets the ClientID value
        /// </summary>
        /// <param name="clientId">string: ClientId</param>
        void SetClientId(string clientId);
        /// <summary>
        /// Methods returns the ClientID value
        /// </summary>
        /// <returns>string: ClientId</returns>
        string GetClientId();
        /// <summary>
        /// Method sets the Scandates and isValid
        /// </summary>
        /// <param name="scanDate">String: Scandate</param>
        /// <param name="isValidScan">Bool: Is scan valid</param>
        void SetScanDates(string scanDate, bool isValidScan);
        /// <summary>
        /// Method deletes the ScanSchedule setting from the registry
        /// </summary>
        void ClearScanSchedule();
    }
}
