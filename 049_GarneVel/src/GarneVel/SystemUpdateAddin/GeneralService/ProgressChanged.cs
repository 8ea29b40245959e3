/*
 * Callback signature reporting a progress value for a DownloadTask.
 */
namespace GarneVel.SystemUpdateAddin.GeneralService
{
    public delegate void ProgressChanged(DownloadTask task, double progress);
}
