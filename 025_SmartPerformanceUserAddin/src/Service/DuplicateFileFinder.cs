/*
 * Runs duplicate-file scans through the inherited sdkAgent and keeps the latest scan, or the SDK's
 * last stored result, as the Result of one shared Task in scanTask. Scan, GetFiles, GetScanResult,
 * MoveFiles and DeleteFiles all read that task: GetFiles pages files out of it, and the move and
 * delete commands mark entries in it as moved or deleted. GetCapability should run before Scan so
 * that requested categories can be checked against categoryCache. Scan should run before MoveFiles
 * so that scanFoldersCache holds a folder. CancelScan and Scan each wait up to 3000 ms on the
 * other's task. Add-in settings store the last scan time, categories and a reset flag, which
 * decide when a stored result counts as expired.
 */
namespace SmartPerformanceUserAddin.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Evritra.VantageService.Utilities;
    using Newtonsoft.Json;
    using SmartPerformanceUserAddin.Helpers;
    using SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder;
    using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
    using ScanResultInternal = PayloadTypes.DuplicateFileFinder.ScanResult;

    /// <summary>
    /// Duplicate File Finder commands.
    /// </summary>
    public class DuplicateFileFinder : SmartUtilityBase, IDuplicateFileFinder
    {
        /// <summary>
        /// Guards creation of scanTask in Scan and GetScanResult, so two callers never both start a
        /// task.
        /// </summary>
        private readonly object scanTaskLock = new object();
        /// <summary>
        /// Null until the first Scan or GetScanResult call; after that it always holds the newest
        /// scan, or the SDK's stored result.
        /// </summary>
        private Task<ScanResultInternal> scanTask;
        /// <summary>
        /// Holds the most recent stop request; Scan gives a pending one up to 3000 ms to finish
        /// before it starts a new scan.
        /// </summary>
        private Task<CancelAnalyzeResult> cancelTask;
        /// <summary>
        /// Set only inside Scan, so it stays null if this session has only loaded a stored result.
        /// </summary>
        private string scanFoldersCache;
        /// <summary>
        /// Null until GetCapability succeeds; while null, Scan flags every requested category as
        /// true.
        /// </summary>
        private List<string> categoryCache;

        /// <inheritdoc/>
        public GetCapabilitysResult GetCapability()
        {
            GetCapabilitysResult result = new GetCapabilitysResult()
            {
                Result = true,
                ResultDescription = "Success",
                Categories = new List<string>(),
            };

            try
            {
                string capability = this.sdkAgent.GetDUFFCapability();
                LogUtil.Logger.Debug("GetDUFFCapability: " + capability);
                // The SDK answers with a JSON array of categories; a null parse becomes an empty
                // list, so the cache ends up empty rather than null.
                List<Category> categories = JsonConvert.DeserializeObject<List<Category>>(capability) ?? new List<Category>();
                // Fills both the response and the cache that Scan uses to flag known categories.
                result.Categories = this.categoryCache = categories.Select(p => p.CategoryName).ToList();
            }
            catch (Exception e)
            {
                result.Result = false;
                result.ResultDescription = "Error getting capability: " + e.Message;
                LogUtil.Logger.Error("Error getting capability:: " + e.Message);
            }

            return result;
        }

        /// <inheritdoc/>
        public ScanResultInternal Scan(ScanRequest request)
        {
            // Unlocked first check; when a scan is still running, control falls through to the
            // error result at the end.
            if (this.scanTask == null || this.scanTask.IsCompleted)
            {
                lock (this.scanTaskLock)
                {
                    // Checked again under the lock, because another caller may have started a scan
                    // after the first check.
                    if (this.scanTask == null || this.scanTask.IsCompleted)
                    {
                        if (this.cancelTask != null && !this.cancelTask.IsCompleted)
                        {
                            // After 3000 ms the new scan starts even if the cancel has not
                            // finished.
                            this.cancelTask.Wait(3000);
                        }

                        this.scanTask = Task.Run(() =>
                        {
                            // The reset flag is written before any check, so a failed or rejected
                            // scan leaves the older stored result marked as expired for
                            // GetScanResult.
                            try
                            {
                                //// Reset save IsReset flag to true:
                                AddinSettingWrapper.Write("DUFFLastScanResultIsReset", "true");
                                string folder = this.scanFoldersCache = request.Folder;
                                // Encodes each category as name|known. Example: request
                                // ["Photos","Videos"] with cache ["Photos"] gives
                                // "Photos|true<>Videos|false".
                                string categories = string.Join("<>", request.Categories.Select(p => p + "|" + (this.categoryCache?.Any(q => q == p) ?? true).ToString().ToLowerInvariant()));

                                // These three early results carry no DiskLabel, Categories or
                                // ScannedLocation, and they leave the reset flag at "true".
                                if (!Directory.Exists(folder))
                                {
                                    return new ScanResultInternal() { ResultCode = AnalyzeResultCode.FolderNotExist.ToString(), ResultDescription = $"'{folder}' not exist." };
                                }

                                if (WindowsHelper.IsEmptyFolder(folder))
                                {
                                    return new ScanResultInternal() { ResultCode = AnalyzeResultCode.FolderIsEmpty.ToString(), ResultDescription = $"'{folder}' is empty" };
                                }

                                if (WindowsHelper.IsSymbolicLink(folder))
                                {
                                    return new ScanResultInternal() { ResultCode = AnalyzeResultCode.HasSymbolLink.ToString(), ResultDescription = $"'{folder}' has symbolic link." };
                                }

                                // The SDK gets both the encoded string and the plain category
                                // list.
                                ScanResultInternal result = this.sdkAgent.AnalyzeDuplicateFiles(folder, categories, request.Categories);
                                if (result.ResultCode == AnalyzeResultCode.Success.ToString())
                                {
                                    // Only a successful scan stamps the time, clears the reset
                                    // flag and stores the encoded categories; GetScanResult later
                                    // decodes those categories.
                                    TimestampManager.SaveCurrentTime("DUFFLastScanTime");
                                    AddinSettingWrapper.Write("DUFFLastScanResultIsReset", "false");
                                    AddinSettingWrapper.Write("DUFFLastScanCategories", categories);
                                }

                                // Label and request data are attached to any SDK result, including
                                // failures.
                                result.DiskLabel = DiskPathManager.GetDiskLabel(folder);
                                result.Categories = request.Categories;
                                result.ScannedLocation = request.Folder;
                                return result;
                            }
                            catch (Exception e)
                            {
                                LogUtil.Logger.Error(e.Message);
                                return new ScanResultInternal() { ResultCode = AnalyzeResultCode.OtherError.ToString(), ResultDescription = e.Message };
                            }
                        });
                        // Blocks the caller, while still holding the lock, until the scan ends, so
                        // a concurrent GetScanResult that reaches the lock waits too.
                        return this.scanTask.Result;
                    }
                }
            }

            // Reached only when another scan was still running at one of the checks.
            string description = $"An scan task is not completed.";
            LogUtil.Logger.Error(description);
            return new ScanResultInternal() { ResultCode = AnalyzeResultCode.OtherError.ToString(), ResultDescription = description };
        }

        /// <inheritdoc/>
        public GetDuplicateFilesResult GetFiles(GetDuplicateFilesRequest request)
        {
            try
            {
                ScanResultInternal scanTaskResult = null;

                // With no task yet, GetScanResult loads the SDK's stored result and waits for it;
                // that result may come back marked Expired.
                if (this.scanTask == null)
                {
                    scanTaskResult = this.GetScanResult();
                }
                else
                {
                    // A running scan makes the call fail rather than wait.
                    if (!this.scanTask.IsCompleted)
                    {
                        string description = string.Format("Get files failed! IsCompleted:{0}", this.scanTask?.IsCompleted);
                        LogUtil.Logger.Error(description);
                        return new GetDuplicateFilesResult() { Result = false, ResultDescription = description };
                    }

                    scanTaskResult = this.scanTask.Result;
                }

                // Files come only from a Success result; an Expired or failed result, or a missing
                // category, yields an empty list.
                List<DuplicateFileItem> files = (scanTaskResult?.ResultCode == AnalyzeResultCode.Success.ToString() ? scanTaskResult.CategoryInfos?.FirstOrDefault(p => p.Category == request.Category)?.FileList : null) ?? new List<DuplicateFileItem>();
                List<DuplicateFileItem> list = files;
                // Split on a non-null string always yields at least one item, so an empty FilterBy
                // keeps only files whose FileType is empty. A filtered list is also sorted by
                // FileName, while an unfiltered one keeps the SDK's order.
                string[] filterItems = request.FilterBy?.Split('|');
                if (filterItems != null && filterItems.Length != 0)
                {
                    list = files.Where(p => filterItems.Any(q => q == p.FileType)).OrderBy(q => q.FileName).ToList();
                }

                // A PageSize of zero or below becomes 1. Example: 25 files and PageSize 10 give 3
                // pages. PageNumber 5 is clamped to 3, so start is 20 and the count is 25 - 20 =
                // 5. PageNumber 0 becomes 1.
                int pageSize = request.PageSize > 0 ? request.PageSize : 1;
                int totalCount = list.Count;
                int totalPages = (int)Math.Ceiling((double)totalCount * 1.0 / pageSize);
                int number = request.PageNumber > totalPages ? totalPages : request.PageNumber;
                number = number < 1 ? 1 : number;
                List<DuplicateFileItem> itemList = new List<DuplicateFileItem>();
                // An empty list gives 0 pages, page number 1 and no items.
                if (totalPages > 0)
                {
                    var start = (number - 1) * pageSize;
                    var endIndex = number == totalPages ? totalCount - start : pageSize;
                    itemList = list.GetRange(start, endIndex);
                }

                GetDuplicateFilesResult result = new GetDuplicateFilesResult()
                {
                    Result = true,
                    PageNumber = number,
                    PageSize = pageSize,
                    TotalCount = totalCount,
                    TotalPages = totalPages,
                    FileItems = itemList,
                };

                // Logs the whole returned page as JSON.
                LogUtil.Logger.Info("GetFiles return:" + result.ToJson());

                return result;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                return new GetDuplicateFilesResult() { Result = false, ResultDescription = e.Message };
            }
        }

        /// <inheritdoc/>
        public CancelAnalyzeResult CancelScan()
        {
            CancelAnalyzeResult result = null;
            // Only one stop request runs at a time; a second call while one is pending gets
            // "cancelling".
            if (this.cancelTask == null || this.cancelTask.IsCompleted)
            {
                this.cancelTask = Task.Run(() =>
                {
                    try
                    {
                        return new CancelAnalyzeResult() { Result = this.sdkAgent.StopAnalyzeDuplicateFile() };
                    }
                    catch (Exception e)
                    {
                        LogUtil.Logger.Error(e.Message);
                        return new CancelAnalyzeResult() { Result = "exception", ResultDescription = e.Message };
                    }
                });
                // Blocks until the SDK answers. Any exception becomes the result "exception".
                result = this.cancelTask.Result;

                //// When call 'scancel' successfully, we need to wait 'scanTask' fininsh.
                if (result.Result == "success" && this.scanTask != null && !this.scanTask.IsCompleted)
                {
                    // Waits at most 3000 ms for the running scan; a result is returned even if the
                    // scan is still going.
                    this.scanTask.Wait(3000);
                }
            }
            else
            {
                string description = $"The cancel task is not completed.";
                result = new CancelAnalyzeResult() { Result = "cancelling", ResultDescription = description };
                LogUtil.Logger.Error(description);
            }

            return result;
        }

        /// <inheritdoc/>
        public ScanResultInternal GetScanResult()
        {
            try
            {
                //// First time get scanTask is null
                if (this.scanTask == null)
                {
                    lock (this.scanTaskLock)
                    {
                        // Rechecked under the lock, so only one loader task is ever created when
                        // several callers arrive first.
                        if (this.scanTask == null)
                        {
                            LogUtil.Logger.Info($"ScanTask is not exist, try get last scan result from SDK.");
                            this.scanTask = Task.Run(() =>
                            {
                                try
                                {
                                    // Loads the last result the SDK kept, which may come from an
                                    // earlier session.
                                    var result = this.sdkAgent.GetScanResDuplicateFiles();
                                    if (result.ResultCode == AnalyzeResultCode.Success.ToString())
                                    {
                                        var scanTime = TimestampManager.LoadTime("DUFFLastScanTime");
                                        var isReset = AddinSettingWrapper.Read("DUFFLastScanResultIsReset");
                                        // A stored success counts as expired when its saved time
                                        // is not within one hour, or when the reset flag is "true"
                                        // after a Reset or a failed scan.
                                        if (!TimestampManager.IsWithinOneHour(scanTime) || isReset == "true")
                                        {
                                            string description = $"The last scan result is expired.";
                                            LogUtil.Logger.Info(description);
                                            // An expired result is returned without Categories or
                                            // DiskLabel.
                                            result.ResultCode = AnalyzeResultCode.Expired.ToString();
                                            result.ResultDescription = description;

                                            return result;
                                        }
                                    }

                                    // Decodes the stored category string. Example:
                                    // "Photos|true<>Videos|false" gives ["Photos","Videos"]; a
                                    // missing setting gives an empty list.
                                    result.Categories = (AddinSettingWrapper.Read("DUFFLastScanCategories") ?? string.Empty).Split(new string[] { "<>" }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('|')[0]).ToList();
                                    // The label comes from the drive of the folder the SDK reports
                                    // as scanned.
                                    result.DiskLabel = DiskPathManager.GetDiskLabel(result.ScannedLocation);
                                    return result;
                                }
                                catch (Exception e)
                                {
                                    LogUtil.Logger.Error(e.Message);
                                    return new ScanResultInternal() { ResultCode = AnalyzeResultCode.OtherError.ToString(), ResultDescription = e.Message };
                                }
                            });
                        }
                    }
                }

                //// Maybe scanTask will be overwrite by 'scan' command, so we record it.
                ScanResultInternal scanResult = this.scanTask.Result;

                // The same expiry check runs on every call, including on a result from Scan. It
                // rewrites the cached task result in place, so once the result is over an hour
                // old, GetFiles finds no Success code and returns no files.
                if (scanResult.ResultCode == AnalyzeResultCode.Success.ToString())
                {
                    var scanTime = TimestampManager.LoadTime("DUFFLastScanTime");
                    var isReset = AddinSettingWrapper.Read("DUFFLastScanResultIsReset");
                    if (!TimestampManager.IsWithinOneHour(scanTime) || isReset == "true")
                    {
                        string description = $"The scan result is expired.";
                        LogUtil.Logger.Info(description);
                        scanResult.ResultCode = AnalyzeResultCode.Expired.ToString();
                        scanResult.ResultDescription = description;
                        return scanResult;
                    }
                }

                return scanResult;
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                return new ScanResultInternal() { ResultCode = AnalyzeResultCode.OtherError.ToString(), ResultDescription = e.Message };
            }
        }

        /// <inheritdoc/>
        public Task<MoveFilesResult> MoveFiles(MoveFilesRequest request)
        {
            return Task.Run(() =>
            {
                MoveFilesResult result = new MoveFilesResult();
                // A null request or an empty file array returns a default result without calling
                // the SDK.
                if (request?.Files == null || request?.Files.Length == 0)
                {
                    return result;
                }

                // Passes the folder of the last Scan; it is null if this session only loaded a
                // stored result.
                result = this.MoveFilesBySDK(FeatureNames.DuplicateFileFinder, request, this.scanFoldersCache, "Folder");
                // With no cached scan, or no per-file outcomes, there is nothing to mark.
                if (this.scanTask == null || result.ResultList == null)
                {
                    return result;
                }

                /// Update the 'OperatedState' value of moved file in 'CategoryInfos' list
                foreach (var item in result.ResultList)
                {
                    // Each file that moved successfully is marked in every category whose list has
                    // the same FilePath. Reading scanTask.Result blocks if a scan is running.
                    if (item.Result)
                    {
                        foreach (CategoryInfo category in this.scanTask.Result.CategoryInfos)
                        {
                            foreach (DuplicateFileItem file in category.FileList)
                            {
                                if (file.FilePath == item.File)
                                {
                                    file.OperatedState = "moved";
                                }
                            }
                        }
                    }
                }

                return result;
            });
        }

        /// <inheritdoc/>
        public Task<DeleteFilesResult> DeleteFiles(DeleteFilesRequest request)
        {
            return Task.Run(() =>
            {
                DeleteFilesResult result = new DeleteFilesResult();
                // A null request or an empty file array returns a default result without calling
                // the SDK.
                if (request?.Files == null || request?.Files.Length == 0)
                {
                    return result;
                }

                result = this.DeleteFilesBySDK(FeatureNames.DuplicateFileFinder, request);
                if (this.scanTask == null || result.ResultList == null)
                {
                    return result;
                }

                /// Update the 'OperatedState' value of deleted file in 'CategoryInfos' list
                foreach (var item in result.ResultList)
                {
                    // Each file that was deleted successfully is marked in every category whose
                    // list has the same FilePath, as MoveFiles does for moved files.
                    if (item.Result)
                    {
                        foreach (CategoryInfo category in this.scanTask.Result.CategoryInfos)
                        {
                            foreach (DuplicateFileItem file in category.FileList)
                            {
                                if (file.FilePath == item.File)
                                {
                                    file.OperatedState = "deleted";
                                }
                            }
                        }
                    }
                }

                return result;
            });
        }

        /// <inheritdoc/>
        public bool Reset()
        {
            try
            {
                // The flag is written before the SDK call, so the stored result reads as expired
                // even if that call returns false or throws. An exception makes the method return
                // false.
                AddinSettingWrapper.Write("DUFFLastScanResultIsReset", "true");
                return this.sdkAgent.Reset(FeatureNames.DuplicateFileFinder);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                return false;
            }
        }
    }
}
