// Stand-in for CloudRequestResponder of the EvritraCloudApi library (Evritra's cloud service client),
// which 006_TalviRio runs with its other daily jobs on the schedule event "TalviRioDailyScheduleTask".
// The library and the cloud servers it talks to can't be had here, so the daily request does nothing
// and completes.
using System.Threading.Tasks;

namespace EvritraCloudApi
{
    public class CloudRequestResponder
    {
        public Task RespondToDailyEventAsync()
        {
            return Task.CompletedTask;
        }
    }
}
