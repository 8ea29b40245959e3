using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Addin;
using Newtonsoft.Json;

namespace NormeVik.Core.Services
{
    /// <summary>
    /// Keeps the add-in's settings in the service's add-in settings of the machine. Scan dates are
    /// kept oldest first, each with whether its scan was valid.
    /// </summary>
    public class VantageServiceSettingsUtils : IAddinSettingsManager
    {
        private const string LastScanDate = "LastScanDate";
        private const string RBSDevicesSupported = "RBSDevicesSupported";
        private const string ScanSchedule = "ScanSchedule";
        private const string ClientId = "ClientId";
        private const string ScanDates = "ScanDates";

        private static AddinSetting Settings => AddinSetting.LocalMachine;

        /// <summary>
        /// The newest valid scan dates, at most numberOfLogs of them, and how many scans (valid or
        /// not) were gone back through to find them.
        /// </summary>
        public (int, List<string>) GetScanDates(int numberOfLogs)
        {
            var dates = new List<string>();
            int total = 0;
            foreach (KeyValuePair<string, bool> scan in ReadScanDates().AsEnumerable().Reverse())
            {
                if (dates.Count >= numberOfLogs)
                {
                    break;
                }
                total++;
                if (scan.Value)
                {
                    dates.Add(scan.Key);
                }
            }
            return (total, dates);
        }

        public void SetScanDates(string scanDate, bool isValidScan)
        {
            List<KeyValuePair<string, bool>> scans = ReadScanDates();
            scans.Add(new KeyValuePair<string, bool>(scanDate, isValidScan));
            Settings.Write(ScanDates, JsonConvert.SerializeObject(scans));
        }

        public void SetLastScanDate(string date) => Settings.Write(LastScanDate, date);

        public string GetLastScanDate() => Settings.Read(LastScanDate);

        public string GetRBSDevicesSupported() => Settings.Read(RBSDevicesSupported);

        public void SetRBSDevicesSupported(string devicesSupported) => Settings.Write(RBSDevicesSupported, devicesSupported);

        public void ClearSavedRBSDevicesSupported() => Settings.Delete(RBSDevicesSupported);

        public void SetScanSchedule(string scanSchedule) => Settings.Write(ScanSchedule, scanSchedule);

        public string GetScanSchedule() => Settings.Read(ScanSchedule);

        public void SetClientId(string clientId) => Settings.Write(ClientId, clientId);

        public string GetClientId() => Settings.Read(ClientId);

        public void ClearScanSchedule() => Settings.Delete(ScanSchedule);

        private static List<KeyValuePair<string, bool>> ReadScanDates()
        {
            string json = Settings.Read(ScanDates);
            return string.IsNullOrEmpty(json)
                ? new List<KeyValuePair<string, bool>>()
                : JsonConvert.DeserializeObject<List<KeyValuePair<string, bool>>>(json);
        }
    }
}
