/*
 * Contract for the large file finder: scan, read results, list files, async move and delete,
 * cancel and reset. It reuses the shared move, delete and cancel result types.
 */
using SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using System.Threading.Tasks;

namespace SmartPerformanceUserAddin.Service
{
    public interface ILargeFileFinder
    {
        LffScanResult Scan(LffScanRequest request);

        LffScanResult GetScanResult();

        LffGetFilesResponse GetFiles(LffGetFilesRequest request);

        Task<MoveFilesResult> MoveFiles(MoveFilesRequest request);

        Task<DeleteFilesResult> DeleteFiles(DeleteFilesRequest request);

        CancelAnalyzeResult CancelScan();

        bool Reset();
    }
}
