/*
 * Runs a large-file scan through the shared SDK agent, keeps the returned file list in memory and
 * serves it back in pages, with move and delete operations marking the cached entries. Scan
 * validates the requested folders or drive letters, runs the analysis on a task created under a
 * lock, and records a successful outcome in add-in settings. GetScanResult reuses that task or,
 * when none exists yet, creates one that loads the SDK's last stored result. Both report a
 * successful result as Expired when the saved scan time is more than an hour old or the reset flag
 * reads "true". GetFiles relies on the task and filesCache that those two methods set, and
 * CancelScan stops a running analysis.
 */
namespace SmartPerformanceUserAddin.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Evritra.VantageService.Utilities;
    using SmartPerformanceUserAddin.Helpers;
    using SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder;
    using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;

    /// <summary>
    /// Gets sdkAgent and the SDK move and delete helpers from SmartUtilityBase; all state is in the
    /// instance fields below, which the task bodies read and write from pool threads.
    /// </summary>
    public class LargeFileFinder : SmartUtilityBase, ILargeFileFinder
    {
        /// <summary>
        /// Guards creation of scanTask in Scan and GetScanResult only; every other read of scanTask
        /// takes no lock.
        /// </summary>
        private readonly object scanTaskLock = new object();

        /// <summary>
        /// Holds the latest scan or last-result load. GetFiles reads its Result to detect an
        /// expired result, and MoveFiles and DeleteFiles update filesCache only when it is set.
        /// </summary>
        private Task<LffScanResult> scanTask;

        private Task<CancelAnalyzeResult> cancelTask;

        /// <summary>
        /// Holds the file list from the last analysis or last-result load. MoveFiles and
        /// DeleteFiles change OperatedState on these same objects, so later pages show the change.
        /// </summary>
        private List<LargeFileItem> filesCache;

        /// <summary>
        /// Holds the folders joined with '|'. The value is passed to the SDK move call and split
        /// again to rebuild ScannedInfo.
        /// </summary>
        private string analyzeFoldersCache;

        private string analyzeFolderTypeCache;

        #region ILargeFileFinder
        public LffScanResult Scan(LffScanRequest request)
        {
            // The check is done twice. The unlocked test skips the lock while a scan runs, and the
            // locked test stops two callers from both starting a scan. A caller that fails either
            // test falls through to the error result at the end of the method.
            if (scanTask == null || scanTask.IsCompleted)
            {
                lock (scanTaskLock)
                {
                    if (scanTask == null || scanTask.IsCompleted)
                    {
                        if (cancelTask != null && !cancelTask.IsCompleted)
                        {
                            // Gives a pending cancel up to 3 seconds to finish so it does not stop
                            // the new analysis; after the timeout the scan starts anyway.
                            cancelTask.Wait(3000);
                        }

                        // The body runs on the pool, but Scan blocks on its Result below while
                        // still holding the lock, so the call is synchronous for its caller.
                        scanTask = Task.Run(() =>
                        {
                            // The reset flag is written first, so until this scan succeeds
                            // GetScanResult reports any earlier successful result as Expired.
                            try
                            {
                                // Common
                                AddinSettingWrapper.Write("BGFFLastScanResultIsReset", "true");
                                // For example, Folders ["C", "D"] becomes "C|D". Both caches are
                                // set before validation, so a rejected request still replaces the
                                // location that MoveFiles passes to the SDK.
                                var analyzeFolders = string.Join("|", request.Folders);
                                analyzeFoldersCache = analyzeFolders;
                                analyzeFolderTypeCache = request.FolderType;

                                LffScanResult scanResult;
                                List<LargeFileItem> files;

                                // The type is compared case-insensitively; any value other than
                                // "Folder" makes each entry be treated as a drive letter.
                                if (string.Equals(request.FolderType, "Folder", StringComparison.OrdinalIgnoreCase))
                                {
                                    // The checks stop at the first bad folder and return its code,
                                    // without calling the SDK or changing filesCache.
                                    foreach (var folder in request.Folders)
                                    {
                                        if (!Directory.Exists(folder))
                                        {
                                            return new LffScanResult
                                            {
                                                ResultCode = AnalyzeResultCode.FolderNotExist.ToString(),
                                                ResultDescription = $"'{folder}' not exist."
                                            };
                                        }
                                        if (WindowsHelper.IsEmptyFolder(folder))
                                        {
                                            return new LffScanResult
                                            {
                                                ResultCode = AnalyzeResultCode.FolderIsEmpty.ToString(),
                                                ResultDescription = $"'{folder}' is empty"
                                            };
                                        }
                                        if (WindowsHelper.IsSymbolicLink(folder))
                                        {
                                            return new LffScanResult
                                            {
                                                ResultCode = AnalyzeResultCode.HasSymbolLink.ToString(),
                                                ResultDescription = $"'{folder}' has symbolic link."
                                            };
                                        }
                                    }
                                }
                                else
                                {
                                    foreach (var drive in request.Folders)
                                    {
                                        // A drive letter such as "D" is turned into the root "D:\"
                                        // before it is tested.
                                        if (!Directory.Exists(drive + ":\\"))
                                        {
                                            return new LffScanResult
                                            {
                                                ResultCode = AnalyzeResultCode.DriveNotExist.ToString(),
                                                ResultDescription = $"Drive '{drive}' not exist."
                                            };
                                        }
                                        if (WindowsHelper.IsEmptyFolder(drive + ":\\"))
                                        {
                                            return new LffScanResult
                                            {
                                                ResultCode = AnalyzeResultCode.FolderIsEmpty.ToString(),
                                                ResultDescription = $"'{drive}' is empty"
                                            };
                                        }
                                    }
                                }

                                // Common
                                (scanResult, files) = sdkAgent.AnalyzeLargeFiles(analyzeFolders, request.FolderType, request.Size);
                                // The list is stored whatever the result code, so GetFiles pages
                                // whatever the SDK returned.
                                filesCache = files;

                                // Only a successful scan saves the time, clears the reset flag and
                                // saves the size and location, which GetScanResult reads back
                                // later.
                                if (scanResult.ResultCode == AnalyzeResultCode.Success.ToString())
                                {
                                    TimestampManager.SaveCurrentTime("BGFFLastScanTime");
                                    AddinSettingWrapper.Write("BGFFLastScanResultIsReset", "false");
                                    AddinSettingWrapper.Write("BGFFLastScanSize", request.Size.ToString());
                                    AddinSettingWrapper.Write("BGFFLastScanLocationType", analyzeFolderTypeCache);
                                    AddinSettingWrapper.Write("BGFFLastScanLocation", analyzeFoldersCache);
                                }

                                // Scanned Info
                                List<FolderInfo> folders = request.Folders.Select(f => new FolderInfo
                                {
                                    Name = f,
                                    Label = DiskPathManager.GetDiskLabel(f)
                                }).ToList();

                                // Attached to every result that came back from the SDK, failed
                                // ones included, so the caller sees what was requested.
                                scanResult.ScannedInfo = new ScannedInfo
                                {
                                    Folders = folders,
                                    FolderType = request.FolderType,
                                    Size = request.Size
                                };

                                return scanResult;
                            }
                            catch (Exception ex)
                            {
                                // Any exception in the body, including one from the SDK, becomes
                                // an OtherError result instead of faulting the task.
                                LogUtil.Logger.Error(ex.Message);
                                return new LffScanResult
                                {
                                    ResultCode = AnalyzeResultCode.OtherError.ToString(),
                                    ResultDescription = ex.Message
                                };
                            }
                        });
                        return scanTask.Result;
                    }
                }
            }

            // Reached while another scan is still running.
            string msg = "An scan task is not completed.";
            LogUtil.Logger.Error(msg);
            return new LffScanResult
            {
                ResultCode = AnalyzeResultCode.OtherError.ToString(),
                ResultDescription = msg
            };
        }

        /// <summary>
        /// Returns the current scan's result and blocks until that scan finishes. With no scan
        /// task, it creates one that loads the SDK's last stored result and settings.
        /// </summary>
        public LffScanResult GetScanResult()
        {
            try
            {
                if (scanTask == null)
                {
                    lock (scanTaskLock)
                    {
                        if (scanTask == null)
                        {
                            LogUtil.Logger.Info("ScanTask is not exist, try get last scan result from SDK.");
                            scanTask = Task.Run(() =>
                            {
                                LffScanResult lastScanResult;
                                List<LargeFileItem> files;
                                try
                                {
                                    (lastScanResult, files) = sdkAgent.GetScanResLargeFiles();
                                    // On success the caches are refilled from the SDK and
                                    // settings. On failure the SDK result is returned with
                                    // ScannedInfo built from whatever the caches hold.
                                    if (lastScanResult.ResultCode == AnalyzeResultCode.Success.ToString())
                                    {
                                        filesCache = files;
                                        var lastScanTime = TimestampManager.LoadTime("BGFFLastScanTime");
                                        var isReset = AddinSettingWrapper.Read("BGFFLastScanResultIsReset");
                                        analyzeFolderTypeCache = AddinSettingWrapper.Read("BGFFLastScanLocationType");
                                        analyzeFoldersCache = AddinSettingWrapper.Read("BGFFLastScanLocation");
                                        // Uses the same expiry rule as the check below; an expired
                                        // result returns early, without ScannedInfo.
                                        if (!TimestampManager.IsWithinOneHour(lastScanTime) || isReset == "true")
                                        {
                                            string msg = "The last scan result is expired.";
                                            LogUtil.Logger.Info(msg);
                                            lastScanResult.ResultCode = AnalyzeResultCode.Expired.ToString();
                                            lastScanResult.ResultDescription = msg;
                                            return lastScanResult;
                                        }
                                    }

                                    // Folders are split from the '|' string with blanks skipped,
                                    // so a null or empty cache gives an empty list; a size setting
                                    // that does not parse becomes 0.
                                    lastScanResult.ScannedInfo = new ScannedInfo
                                    {
                                        Folders = (analyzeFoldersCache ?? string.Empty).Split('|')
                                            .Where(f => !string.IsNullOrEmpty(f))
                                            .Select(f => new FolderInfo { Name = f, Label = DiskPathManager.GetDiskLabel(f) })
                                            .ToList(),
                                        FolderType = analyzeFolderTypeCache,
                                        Size = int.TryParse(AddinSettingWrapper.Read("BGFFLastScanSize"), out int size) ? size : 0
                                    };
                                }
                                catch (Exception ex)
                                {
                                    LogUtil.Logger.Error(ex.Message);
                                    lastScanResult = new LffScanResult
                                    {
                                        ResultCode = AnalyzeResultCode.OtherError.ToString(),
                                        ResultDescription = ex.Message
                                    };
                                }

                                return lastScanResult;
                            });
                        }
                    }
                }

                // Waits for a running scan. The same result object is changed below, so a later
                // GetFiles also sees the Expired code.
                var scanResult = scanTask.Result;
                if (scanResult.ResultCode == AnalyzeResultCode.Success.ToString())
                {
                    var lastScanTime = TimestampManager.LoadTime("BGFFLastScanTime");
                    var isReset = AddinSettingWrapper.Read("BGFFLastScanResultIsReset");
                    // For example, a scan that succeeded two hours ago, or one followed by Reset
                    // writing "true", comes back as Expired while filesCache is kept.
                    if (!TimestampManager.IsWithinOneHour(lastScanTime) || isReset == "true")
                    {
                        string msg = "The scan result is expired.";
                        LogUtil.Logger.Info(msg);
                        scanResult.ResultCode = AnalyzeResultCode.Expired.ToString();
                        scanResult.ResultDescription = msg;
                        return scanResult;
                    }
                }

                return scanResult;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return new LffScanResult
                {
                    ResultCode = AnalyzeResultCode.OtherError.ToString(),
                    ResultDescription = ex.Message
                };
            }
        }

        /// <summary>
        /// Returns one page of filesCache. A running scan is refused, and a missing task is first
        /// created through GetScanResult.
        /// </summary>
        public LffGetFilesResponse GetFiles(LffGetFilesRequest request)
        {
            try
            {
                if (scanTask == null)
                {
                    // Loads the last result so filesCache is filled.
                    GetScanResult();
                }
                else if (!scanTask.IsCompleted)
                {
                    var msg = $"Get files failed! IsCompleted:{scanTask?.IsCompleted}";
                    LogUtil.Logger.Error(msg);
                    return new LffGetFilesResponse
                    {
                        Result = false,
                        ResultDescription = msg,
                    };
                }

                // A page size of zero or less is treated as 1.
                int pageSize = request.PageSize > 0 ? request.PageSize : 1;
                // An expired result pages no files.
                var cache = scanTask.Result.ResultCode == AnalyzeResultCode.Expired.ToString() ? new List<LargeFileItem>() : filesCache;
                var totalCount = cache.Count;
                int totalPages = (int)Math.Ceiling((totalCount *1.0) / pageSize);
                // The page number is clamped to the last page, then raised to at least 1; with no
                // files there are 0 pages, so any request becomes page 1 and returns an empty
                // list.
                var pageNumber = request.PageNumber > totalPages ? totalPages : request.PageNumber;
                pageNumber = pageNumber < 1 ? 1 : pageNumber;
                var files = new List<LargeFileItem>();
                if (totalPages > 0)
                {
                    // For example, 25 files with page size 10 give 3 pages. A request for page 5
                    // becomes page 3, with skip 20 and take 25 − 20 = 5, so GetRange never reads
                    // past the end of the list.
                    int skip = (pageNumber - 1) * pageSize;
                    int take = pageNumber == totalPages ? totalCount - skip : pageSize;
                    files = cache.GetRange(skip, take);
                }

                var getFilesResponse = new LffGetFilesResponse
                {
                    Result = true,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalCount = totalCount,
                    TotalPages = totalPages,
                    FileItems = files
                };
                // Logs the whole response, including every file item on the page.
                LogUtil.Logger.Info("GetFiles return:" + getFilesResponse.ToJson());
                return getFilesResponse;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return new LffGetFilesResponse
                {
                    Result = false,
                    ResultDescription = ex.Message,
                };
            }
        }

        /// <summary>
        /// Moves the files on a pool task and marks the cached item of each successfully moved path
        /// as "moved".
        /// </summary>
        public Task<MoveFilesResult> MoveFiles(MoveFilesRequest request)
        {
            return Task.Run(() =>
            {
                var moveFilesResult = new MoveFilesResult();
                // A null request, or a null or empty file array, returns a default result without
                // calling the SDK.
                if (request?.Files == null || request?.Files.Length == 0)
                {
                    return moveFilesResult;
                }

                // The location and type cached by the last scan or load are sent to the SDK
                // together with the files.
                moveFilesResult = MoveFilesBySDK(
                    FeatureNames.LargeFileFinder,
                    request,
                    analyzeFoldersCache,
                    analyzeFolderTypeCache);

                // Paths are matched to FilePath by exact, case-sensitive string equality, and
                // failed entries leave the state unchanged.
                if (scanTask != null && moveFilesResult.ResultList != null)
                {
                    // update opration state
                    foreach (var movedFile in moveFilesResult.ResultList)
                    {
                        if (movedFile.Result)
                        {
                            foreach (var file in filesCache ?? new List<LargeFileItem>())
                            {
                                if (file.FilePath == movedFile.File)
                                {
                                    file.OperatedState = "moved";
                                }
                            }
                        }
                    }
                }

                return moveFilesResult;
            });
        }

        /// <summary>
        /// Follows the same flow as MoveFiles, but deleted items are marked "deleted".
        /// </summary>
        public Task<DeleteFilesResult> DeleteFiles(DeleteFilesRequest request)
        {
            return Task.Run(() =>
            {
                var deleteFilesResult = new DeleteFilesResult();
                if (request?.Files == null || request?.Files.Length == 0)
                {
                    return deleteFilesResult;
                }

                deleteFilesResult = DeleteFilesBySDK(FeatureNames.LargeFileFinder, request);

                if (scanTask != null && deleteFilesResult.ResultList != null)
                {
                    // update opration state
                    foreach (var movedFile in deleteFilesResult.ResultList)
                    {
                        if (movedFile.Result)
                        {
                            foreach (var file in filesCache ?? new List<LargeFileItem>())
                            {
                                if (file.FilePath == movedFile.File)
                                {
                                    file.OperatedState = "deleted";
                                }
                            }
                        }
                    }
                }

                return deleteFilesResult;
            });
        }

        /// <summary>
        /// Asks the SDK to stop the analysis and blocks until it answers; on "success" it gives a
        /// running scan up to 3 seconds to return. If an earlier cancel is still pending, it
        /// returns "cancelling" without calling the SDK again.
        /// </summary>
        public CancelAnalyzeResult CancelScan()
        {
            CancelAnalyzeResult cancelResult = null;
            if (cancelTask == null || cancelTask.IsCompleted)
            {
                cancelTask = Task.Run(() =>
                {
                    try
                    {
                        // An SDK exception is turned into the result "exception" with its message.
                        return new CancelAnalyzeResult { Result = sdkAgent.StopAnalyzeLargeFile() };
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error(ex.Message);
                        return new CancelAnalyzeResult
                        {
                            Result = "exception",
                            ResultDescription = ex.Message
                        };
                    }
                });

                cancelResult = cancelTask.Result;
                if (cancelResult.Result == "success" && scanTask != null && !scanTask.IsCompleted)
                {
                    scanTask.Wait(3000);
                }
            }
            else
            {
                string msg = "The cancel task is not completed.";
                cancelResult = new CancelAnalyzeResult
                {
                    Result = "cancelling",
                    ResultDescription = msg
                };
                LogUtil.Logger.Error(msg);
            }

            return cancelResult;
        }

        /// <summary>
        /// The reset flag is written first, so even when the SDK reset fails or throws,
        /// GetScanResult reports any stored successful result as Expired.
        /// </summary>
        public bool Reset()
        {
            try
            {
                AddinSettingWrapper.Write("BGFFLastScanResultIsReset", "true");
                return sdkAgent.Reset(FeatureNames.LargeFileFinder);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return false;
            }
        }
        #endregion

    }
}
