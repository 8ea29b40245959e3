/*
 * Declares one asynchronous method returning a scan log string for a ScanLogConfig.
 */
using System.Threading.Tasks;
using NormeVik.Engine.Services;

namespace NormeVik.Engine.Interfaces
{
    internal interface IGetScanLogService
    {
        Task<string> GetScanLog(ScanLogConfig scanLogConfig);
    }
}
