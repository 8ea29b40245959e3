using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UsageReminder.EServicesApi.Warranty.V1.Interface;
using UsageReminder.EServicesApi.Warranty.V1.Models;
using UsageReminder.Services;

namespace UsageReminder.EServicesApi.Warranty.V1.Services
{
    /// <summary>
    /// Asks the support service for a serial number's warranty: GET {ServiceUrl}/warranty/{serial}.
    /// The service address is the add-in's cloud setting ServiceUrlKey. An unknown serial answers
    /// 404, which reaches the caller as a WebException.
    /// </summary>
    public class SupportAPIWarrantyAgent : ISupportAPIWarranty
    {
        public const string ServiceUrlKey = "TalviRio.Notifications.Warranty.ServiceUrl";

        public async Task<SupportAPIWarrantyStatus> GetWarrantyStatusAsync(string serialNumber)
        {
            string serviceUrl = AddinSettingsAgent.GetSettings(ServiceUrlKey);
            if (string.IsNullOrEmpty(serviceUrl))
            {
                throw new InvalidOperationException("No warranty service is set (" + ServiceUrlKey + ")");
            }

            using (var client = new WebClient())
            {
                string json = await client.DownloadStringTaskAsync(serviceUrl.TrimEnd('/') + "/warranty/" + Uri.EscapeDataString(serialNumber ?? string.Empty));
                return JsonConvert.DeserializeObject<SupportAPIWarrantyStatus>(json);
            }
        }

        /// <summary>
        /// Null when the service knows no warranty period for the machine.
        /// </summary>
        public async Task<BasicSystemWarrantyStatus> GetBasicWarrantyStatusAsync(string serialNumber)
        {
            var status = await GetWarrantyStatusAsync(serialNumber);
            var periods = status?.Warranties?.OrderBy(p => p.Start).ToList();
            if (periods == null || periods.Count == 0)
            {
                return null;
            }

            bool gap = false;
            DateTime coveredUntil = periods[0].End;
            foreach (var period in periods.Skip(1))
            {
                gap |= period.Start > coveredUntil.AddDays(1);
                if (period.End > coveredUntil)
                {
                    coveredUntil = period.End;
                }
            }

            return new BasicSystemWarrantyStatus
            {
                ExpirationDate = coveredUntil,
                IsWarrantyExtended = periods.Any(p => !string.Equals(p.Type, "Base", StringComparison.OrdinalIgnoreCase)),
                Status = gap ? BasicSystemWarrantyStatus.WarrantyStatus.GapInWarranty
                    : coveredUntil < DateTime.Now ? BasicSystemWarrantyStatus.WarrantyStatus.Expired
                    : BasicSystemWarrantyStatus.WarrantyStatus.InWarranty
            };
        }
    }
}
