// Stand-in for AppStatusAgent of the EvritraCloudApi library (Evritra's cloud service client), which
// 006_TalviRio calls when the companion app is uninstalled, to report the app's new status to the
// cloud. The library and the cloud servers can't be had here, so the report is not sent.
using System.Threading.Tasks;

namespace EvritraCloudApi
{
    public class AppStatusAgent
    {
        public enum AppStatus
        {
            Uninstalled
        }

        public Task ReactToAppStatusChangeAsync(AppStatus status)
        {
            return Task.CompletedTask;
        }
    }
}
