/*
 * States of a scheduled update run, from started through stopped.
 */
namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    public enum ScheduleUpdateStatus
    {
        Started,
        DownloadAndInstallInProgress,
        DownloadAndInstallCanceled,
        Stopped
    }
}
