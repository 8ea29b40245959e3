/*
 * Declares two lookups that return results as strings for a ScanLogConfig.
 */
using NormeVik.Engine.Services;

namespace NormeVik.Engine.Interfaces
{
    public interface IGetPreviousResultsService
    {
        string GetPreviousResults(ScanLogConfig scanLogConfig);
        string GetMultiplePreviousResults(ScanLogConfig scanLogConfig);
    }
}
