// Stand-in for CloudRequestResponder of the EvritraCloudApi library (Evritra's cloud service client),
// which 006_TalviRio runs with its other daily jobs on the schedule event "TalviRioDailyScheduleTask": it
// posts {"request":"Daily"} to <server>/daily, the server being the TalviRio add-in setting
// CloudServerUrl (HKCU\Software\Evritra\VantageService\AddinData\TalviRio); without it nothing is sent.
using System.Net;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace EvritraCloudApi
{
    public class CloudRequestResponder
    {
        internal const string SettingsKey = @"HKEY_CURRENT_USER\Software\Evritra\VantageService\AddinData\TalviRio";

        public async Task RespondToDailyEventAsync()
        {
            string server = Registry.GetValue(SettingsKey, "CloudServerUrl", null) as string;
            if (server != null)
            {
                using (var client = new WebClient())
                {
                    await client.UploadStringTaskAsync(server.TrimEnd('/') + "/daily", "{\"request\":\"Daily\"}");
                }
            }
        }
    }
}
