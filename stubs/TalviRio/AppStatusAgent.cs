// Stand-in for AppStatusAgent of the EvritraCloudApi library (Evritra's cloud service client), which
// 006_TalviRio calls when the companion app is uninstalled, to report the app's new status to the
// cloud: it posts {"status":"Uninstalled"} to <server>/appstatus, the server being the TalviRio add-in
// setting CloudServerUrl (HKCU\Software\Evritra\VantageService\AddinData\TalviRio); without it nothing
// is sent.
using System.Net;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace EvritraCloudApi
{
    public class AppStatusAgent
    {
        public enum AppStatus
        {
            Uninstalled
        }

        public async Task ReactToAppStatusChangeAsync(AppStatus status)
        {
            string server = Registry.GetValue(CloudRequestResponder.SettingsKey, "CloudServerUrl", null) as string;
            if (server != null)
            {
                using (var client = new WebClient())
                {
                    await client.UploadStringTaskAsync(server.TrimEnd('/') + "/appstatus", JsonConvert.SerializeObject(new { status = status.ToString() }));
                }
            }
        }
    }
}
