/*
 * Keeps one process-wide scheduled-update status, created as Stopped on the first access to
 * Instance and changed only through the event methods. A start always sets Started, while stop,
 * cancel and manual search each change it under their own conditions.
 */
using Evritra.VantageService.Utilities.LogUtil;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    public class ScheduleUpdateStatusManager
    {
        private static ScheduleUpdateStatusManager _instance = null;
        private ScheduleUpdateStatus _status;
        private ScheduleUpdateStatusManager()
        {
            _status = ScheduleUpdateStatus.Stopped;
        }

        public static ScheduleUpdateStatusManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ScheduleUpdateStatusManager();
                }
                return _instance;
            }
        }

        public ScheduleUpdateStatus Status { get { return _status; } }

        public void OnScheduleUpdateStart()
        {
            _status = ScheduleUpdateStatus.Started;
        }

        public void OnScheduleUpdateStop()
        {
            // Only Started goes back to Stopped, so a DownloadAndInstallCanceled status survives a
            // stop.
            if (Status == ScheduleUpdateStatus.Started)
            {
                _status = ScheduleUpdateStatus.Stopped;
            }
        }

        public void OnDownloadAndInstallCancelled()
        {
            _status = ScheduleUpdateStatus.DownloadAndInstallCanceled;
        }

        public void OnMannualSearchStarted()
        {
            // A manual search clears only the cancelled status and leaves Started unchanged.
            if (_status == ScheduleUpdateStatus.DownloadAndInstallCanceled)
            {
                _status = ScheduleUpdateStatus.Stopped;
            }
           
        }
    }
  
}
