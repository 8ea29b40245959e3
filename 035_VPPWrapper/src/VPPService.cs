/*
 * Collects this machine's BIOS, model, operating-system and serial details plus its driver list,
 * and posts them as JSON to a backend through one HttpClient held per instance. CollectDataAsync
 * sends the machine record first and posts the drivers under the serial number only if that
 * succeeds. Any failure, whether thrown or an HTTP error status, is reported as false rather than
 * raised.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using VPPComponent;

namespace VPPWrapper
{
    public class VPPService
    {
        private const string VppMachineDataUri = "machines";
        /// <summary>
        /// Shared by every call on this instance, so headers set on it persist between calls.
        /// </summary>
        private readonly HttpClient _client;
        private readonly string bffBaseUri;

        public VPPService(string bffBaseUri)
        {
            this.bffBaseUri = bffBaseUri;
            _client = new HttpClient();

            _client.BaseAddress = new Uri(this.bffBaseUri);
            // Requests carry no default Accept header, and one that runs past 60 seconds throws,
            // which CollectDataAsync turns into false.
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.Timeout = TimeSpan.FromSeconds(60);
        }

        /// <summary>
        /// Reads the computer-system manufacturer and compares it in upper case, so "Evritra Corp"
        /// passes and "Other" fails.
        /// </summary>
        public bool IsEvritraDevice()
        {
            var vppCnt = new VppFunctions();
            string[] query = { "manufacturer" };
            var ret = vppCnt.GetWin32Property(VppFunctions.Win32Table.ComputerSystem, query);
            // An empty result counts as a match, so the check fails only when a manufacturer is
            // read and lacks EVRITRA.
            if (ret.Any() && ret[0].ToUpper().IndexOf("EVRITRA") <= -1)
            {
                return false;
            }
            return true;
        }

        public async Task<bool> CollectDataAsync(string accessToken)
        {
            try
            {
                LogUtil.Logger.Info("CollectDataAsync -> Start to get device data");
                // Set on the client's defaults rather than on the request, so this token stays on
                // later requests from the same instance.
                _client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                var vppFunctions = new VppFunctions();
                string[] query = { "manufacturer" };
                var machineInfo = new MachineInformation();
                var bios = vppFunctions.GetBios();
                //The biosname read from bios maybe includes special words that backend cannot accept, so need refine them
                machineInfo.biosName = RefineBiosInfo(bios.name);
                machineInfo.biosVersion = RefineBiosInfo(bios.version);
                machineInfo.machineTypeModel = Device.Smbios.Mtm;
                // Reuses the one-slot query array, now asking the product table for the model
                // family.
                query[0] = "SystemFamily";
                var ret = vppFunctions.GetWin32Property(VppFunctions.Win32Table.Product, query);
                // An empty result makes this index throw, which the catch turns into false.
                machineInfo.modelName = ret[0];
                machineInfo.operatingSystemName = SanitizeOSName(Device.Os.OsName);
                machineInfo.operatingSystemVersion = Device.Os.OsFullVersion;
                // Kept in a variable because the driver upload path is built from it.
                var serialNumber = Device.Smbios.EvritraSerialNumber;
                machineInfo.serialNumber = serialNumber;

                var sendContent = new StringContent(JsonConvert.SerializeObject(machineInfo), Encoding.UTF8, "application/json");
                LogUtil.Logger.Info("CollectDataAsync -> Start to post machine info: " + JsonConvert.SerializeObject(machineInfo));
                HttpResponseMessage response = await _client.PostAsync(VppMachineDataUri, sendContent);
                LogUtil.Logger.Info($"CollectDataAsync -> Post data result: {VppMachineDataUri} {response.StatusCode}");
                // Drivers are posted only after the machine record is accepted.
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                var drivers = vppFunctions.GetAllDrivers();
                sendContent = new StringContent(JsonConvert.SerializeObject(drivers), Encoding.UTF8, "application/json");
                LogUtil.Logger.Info("CollectDataAsync -> Start to post driver info： " + JsonConvert.SerializeObject(drivers));

                // A serial such as ABC123 gives machines/ABC123/drivers, resolved against the base
                // address.
                var uri = $"machines/{serialNumber}/drivers";
                response = await _client.PostAsync(uri, sendContent);
                LogUtil.Logger.Info($"CollectDataAsync -> Post driver data result:{uri} {response?.StatusCode}");
                return response != null && response.IsSuccessStatusCode;
            }
            catch(Exception ex)
            {
                // Timeouts, network errors and index errors all land here, and only the message is
                // logged.
                LogUtil.Logger.Info("VppService.CollectDataAsync failed: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Null or empty comes back unchanged; otherwise the result is cut to at most 50
        /// characters, so "Microsoft Windows 11 Pro (x64)" becomes "Microsoft Windows 11 Pro x64".
        /// </summary>
        private static string SanitizeOSName(string osName)
        {
            if (string.IsNullOrEmpty(osName))
            {
                return osName;
            }
            // Remove any characters that are not alphanumeric or space
            string sanitized = Regex.Replace(osName, @"[^a-zA-Z0-9 ]", "").Trim();

            // Trim the string to 50 characters if it's longer
            if (sanitized.Length > 50)
            {
                sanitized = sanitized.Substring(0, 50);
            }

            return sanitized;
        }
        /// <summary>
        /// Keeps ASCII letters, digits, parentheses, spaces and dots, with no trim or length cap,
        /// so "R1.23-X_v" becomes "R1.23Xv" and null passes through.
        /// </summary>
        private static string RefineBiosInfo(string biosInfo)
        {
            if (!string.IsNullOrEmpty(biosInfo))
            {
                string pattern = @"[^a-zA-Z0-9( ).]";
                biosInfo = Regex.Replace(biosInfo, pattern, "");
            }

            return biosInfo;
        }
    }
}
