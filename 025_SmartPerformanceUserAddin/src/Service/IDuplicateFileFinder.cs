/*
 * Contract for the duplicate file finder: capability query, scan and scan result, listing
 * duplicates, file moves and deletes as tasks, cancel and reset.
 */
using SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using System.Threading.Tasks;

namespace SmartPerformanceUserAddin.Service
{
    public interface IDuplicateFileFinder
    {
        GetCapabilitysResult GetCapability();

        ScanResult Scan(ScanRequest request);

        ScanResult GetScanResult();

        GetDuplicateFilesResult GetFiles(GetDuplicateFilesRequest getDuplicateFilesRequest);

        Task<MoveFilesResult> MoveFiles(MoveFilesRequest request);

        Task<DeleteFilesResult> DeleteFiles(DeleteFilesRequest request);

        CancelAnalyzeResult CancelScan();

        bool Reset();
    }
}
