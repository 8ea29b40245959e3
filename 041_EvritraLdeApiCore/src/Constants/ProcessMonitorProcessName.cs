/*
 * Holds the fixed process-name string exposed as the AddinHost constant.
 */
namespace Evritra.LdeApi.Core.Constants
{
    public static class ProcessMonitorProcessName
    {
        public const string AddinHost = "GarneVel-(NormeVik)";
    }
}
