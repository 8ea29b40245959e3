/*
 * Contract for the disk analyzer. It covers storage and drive queries, starting, polling and
 * cancelling an analysis, listing file types and files, file actions, folder selection and reset.
 * Only DeleteFiles and MoveFiles return tasks; every other member is synchronous. Progress
 * callbacks are optional and default to null.
 */
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using System;
using System.Threading.Tasks;

namespace SmartPerformanceUserAddin.Service
{
    public interface IDiskAnalyze
    {
        GetPCStorageResult GetPCStorage();

        /// <summary>
        /// Both LaunchAnalyze and GetAnalyzeResult return an AnalyzeResult, so a caller can read
        /// the same result shape at launch and on later polls.
        /// </summary>
        AnalyzeResult LaunchAnalyze(LaunchAnalyzeRequest request, Action<AnalyzeProgress> progressCallback = null);

        AnalyzeResult GetAnalyzeResult(Action<AnalyzeProgress> progressCallback = null);

        CancelAnalyzeResult CancelAnalyze();

        CancelAnalyzeResult GetCancelResult();

        GetDriversResult GetDriverDetails();

        GetDriversResult GetDriversByLocal();

        GetFileTypeInfosResult GetFileTypeInfos(GetFileTypeInfosRequest request);

        GetFilesResult GetFiles(GetFilesRequest request);

        Task<DeleteFilesResult> DeleteFiles(DeleteFilesRequest request);

        Task<MoveFilesResult> MoveFiles(MoveFilesRequest request);

        OpenFileLocationResult OpenFileLocation(OpenFileLocationRequest request);

        OpenFileResult OpenFile(OpenFileRequest request);

        SelectFolderResult SelectFolder();

        CloseSubMenuResult CloseSubMenu(string szCode);

        bool Reset();
    }
}
