namespace GarneVel.SystemUpdateAddin.ScheduleUpdate
{
    public enum ScheduleUpdateStatus
    {
        Started,
        DownloadAndInstallCanceled,
        Stopped
    }
}
