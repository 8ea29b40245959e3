/*
 * Runs three disk-scanning features (disk analysis, duplicate-file search and large-file search)
 * through SmartUtilitySDK objects. It keeps one status record per feature and broadcasts each
 * status change as a custom event. A scan marks its feature Running, calls the SDK under a shared
 * API lock, and then turns the SDK's JSON string into result objects. A matching Stop method and
 * the finishing scan both settle the final status under a separate cancel lock, so whichever
 * finishes second sees what the first one wrote. A drive-change notification can also cancel a
 * running disk or large-file scan whose drives are no longer present.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Newtonsoft.Json.Linq;
using SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder;
using SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using SmartPerformanceUserAddin.Service;
using SmartUtilitySDK;
using DiskAnalyzer = SmartUtilitySDK.DiskAnalyzer;
using DuplicateFileFinder = SmartUtilitySDK.DuplicateFileFinder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace SmartPerformanceUserAddin
{
    /// <summary>
    /// Process-wide singleton reached through Instance; the private constructor builds the SDK
    /// objects once.
    /// </summary>
    public class SmartUtilityAgent
    {
        #region members
        /// <summary>
        /// Lazy&lt;T&gt; with its default thread-safety mode runs the factory at most once, even
        /// when several threads read Instance at the same moment.
        /// </summary>
        private static readonly Lazy<SmartUtilityAgent> _instance = new Lazy<SmartUtilityAgent>(() => { return new SmartUtilityAgent(); });
        /// <summary>
        /// One Feature entry per feature, each keyed by name. Every read and write of an entry's
        /// Status goes through _statusLock, in CheckStatus, SetStatus and GetFeatureCode.
        /// </summary>
        private UtilityStatus _utilityStatus;

        /// <summary>
        /// Guards the feature list. SetStatus fires the change event while it still holds this
        /// lock.
        /// </summary>
        private readonly object _statusLock = new object();
        /// <summary>
        /// Name under which OnUtilityStatusChanged publishes the whole status JSON.
        /// </summary>
        private readonly string StatusChangedEvent = "Evritra.SmartUtility.StatusChangedEvent";

        private DiskAnalyzer _diskAnalyzer;

        private DuplicateFileFinder _duplicateFileFinder;

        private BigFileFinder _largeFileFinder;

        /// <summary>
        /// Serializes calls into the SDK objects. A background scan holds it for its whole SDK
        /// call, so any other locked API call waits until that scan returns.
        /// </summary>
        private readonly object _apiLocker = new object();

        private SmartUtilitySDK.Common _sdkCommon;

        /// <summary>
        /// Makes the end of a scan and a Stop request run one after the other, so only one of them
        /// decides the final status.
        /// </summary>
        private readonly object _cancelLock = new object();
        /// <summary>
        /// A new source is created by each AnalyzeDisk call. CancelScanning cancels it when a
        /// scanned drive disappears, which releases the caller that is blocked waiting for the
        /// result.
        /// </summary>
        private CancellationTokenSource? _diskAnalyzerCts;
        private CancellationTokenSource? _LargeFileFinderCts;
        #endregion

        #region methods
        /// <summary>
        /// Private so that the Lazy factory is the only way to create the object.
        /// </summary>
        private SmartUtilityAgent()
        {
            // All three features start in Init with no context; the scan methods attach a context
            // once they begin.
            _utilityStatus = new UtilityStatus()
            {
                FeatureList = new List<Feature>()
                {
                    new Feature()
                    {
                        Name=FeatureNames.DiskAnalyzer,
                        Status=FeatureStatus.Init.ToString(),
                        Code=FeatureCodes.DiskAnalyzer
                    },
                    new Feature()
                    {
                        Name=FeatureNames.DuplicateFileFinder,
                        Status=FeatureStatus.Init.ToString(),
                        Code=FeatureCodes.DuplicateFileFinder
                    },
                    new Feature()
                    {
                        Name=FeatureNames.LargeFileFinder,
                        Status=FeatureStatus.Init.ToString(),
                        Code=FeatureCodes.LargeFileFinder
                    }
                }
            };

            LogUtil.Logger.Info("Initialize SDK");
            var sdkVersion = typeof(DiskAnalyzer).Assembly.GetName().Version;
            LogUtil.Logger.Info($"SDK version: {sdkVersion}");
            // All four SDK objects share the same data folder and log folder under the
            // configuration root.
            var addinDataPath = VantageConfigUtil.ConfigurationRoot + @"AddinData\SmartPerformanceUserAddin";
            var logPath = VantageConfigUtil.ConfigurationRoot + @"Logs\SmartUtility";
            _diskAnalyzer = new DiskAnalyzer(addinDataPath, logPath);
            _duplicateFileFinder = new DuplicateFileFinder(addinDataPath, logPath);
            _largeFileFinder = new BigFileFinder(addinDataPath, logPath);
            _sdkCommon = new SmartUtilitySDK.Common(addinDataPath, logPath);
            LogUtil.Logger.Info("SDK initialized");
        }

        public UtilityStatus UtilityStatus => _utilityStatus;
        public static SmartUtilityAgent Instance
        { get { return _instance.Value; } }
        public string GetPCStorage()
        {
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to GetPCStorage");
                return this._diskAnalyzer.GetPCStorage();
            }
        }

        public string GetDriveDetails()
        {
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to GetDriveDetails");
                return _sdkCommon.GetDriveDetails();
            }
        }

        /// <summary>
        /// Runs one disk analysis and blocks until it ends or the token is cancelled. drivePath may
        /// hold several paths joined by '|', and the SDK receives it unchanged. An SDK failure
        /// resets the status to Init and rethrows. If a Stop has already won, the result is
        /// rewritten to Stopped.
        /// </summary>
        public AnalyzeResult AnalyzeDisk(string drivePath, string driveType)
        {
            // Only Running blocks a new run, so a call made while a stop is Cancelling goes
            // through.
            if (CheckDiskAnalyzeStatus(FeatureStatus.Running))
            {
                throw new Exception("Can not launch analyze again because analyze is in progress.");
            }
            // For example, "A|B" becomes two FolderInfo entries, A and B, each with its label.
            // DriveChanged later compares these names with the drives that are present.
            var folderInfos = drivePath.Split('|').Select(f => new FolderInfo() { Name = f, Label = DiskPathManager.GetDiskLabel(f) }).ToList();
            // The context is kept until the next run replaces it, because SetStatus overwrites it
            // only when a new one is passed.
            SetStatus(FeatureNames.DiskAnalyzer, FeatureStatus.Running, new FeatureContext() { ScannedInfo = new ScannedInfo() { Folders = folderInfos, FolderType = driveType } });
            // Replaces the previous run's source, so CancelScanning always reaches the latest run.
            _diskAnalyzerCts = new CancellationTokenSource();
            var cancelToken = _diskAnalyzerCts.Token;
            //call sdk
            Task<string> task = Task.Run(() =>
            {
                // Runs on a pool thread so that the calling thread can wait on either this task or
                // the cancellation signal.
                lock (_apiLocker)
                {
                    LogUtil.Logger.Debug($"call sdk API to AnalyzeDisk {drivePath}, {driveType}");
                    string sdkResult = this._diskAnalyzer.AnalyzeDisk(drivePath, driveType);
                    LogUtil.Logger.Debug("result from sdk (AnalyzeDisk): " + sdkResult);
                    return sdkResult;
                }
            });
            // Completes only when the token is cancelled, giving WhenAny a second task to race
            // against the SDK call.
            var tcs = new TaskCompletionSource<bool>();
            // Disposing the registration after the wait keeps a later Cancel from reaching this
            // TaskCompletionSource.
            using (cancelToken.Register(() => tcs.TrySetResult(true)))
            {
                // Blocks the caller synchronously. The token winning means a scanned drive was
                // removed. The SDK task keeps running and holds _apiLocker until the SDK returns,
                // but its result is never read.
                if (Task.WhenAny(task, tcs.Task).GetAwaiter().GetResult() == tcs.Task)
                {
                    LogUtil.Logger.Debug("AnalyzeDisk was cancelled by external event");
                    SetStatus(FeatureNames.DiskAnalyzer, FeatureStatus.Cancelled);

                    // On this path the caller gets DriveNotExist rather than Stopped, whatever the
                    // SDK later returns.
                    return new AnalyzeResult
                    {
                        ResultCode = AnalyzeResultCode.DriveNotExist.ToString(),
                        ResultDescription="Drives not existed"
                    };
                }
            }

            string result;
            // Taken before the result is read so that StopAnalyzeDisk's final check cannot
            // interleave with the status update here.
            lock (_cancelLock)
            {
                try
                {
                    // Rethrows any exception the SDK call raised. A result that is not JSON, or
                    // that has no "code" field, also throws here, and the catch block handles
                    // both.
                    result = task.GetAwaiter().GetResult();
                    var jObject = JObject.Parse(result);
                    // Cancelled here means StopAnalyzeDisk already got a completed stop from the
                    // SDK. The run is then reported as Stopped, and the status stays Cancelled
                    // instead of becoming Completed.
                    if (CheckDiskAnalyzeStatus(FeatureStatus.Cancelled))
                    {
                        LogUtil.Logger.Debug("Already cancelled, update the code to stopped");
                        jObject["code"] = "stopped";
                        return ConvertToAnalyzeResult(jObject.ToString());
                    }
                    // "stopped" is compared case-insensitively. Any other code, including an error
                    // code, still marks the feature Completed; ConvertToAnalyzeResult then reports
                    // SDKError.
                    var status = jObject["code"].ToString().ToLower() == "stopped" ? FeatureStatus.Cancelled : FeatureStatus.Completed;
                    SetStatus(FeatureNames.DiskAnalyzer, status);
                }
                catch
                {
                    // Resets to Init so that a later AnalyzeDisk or Stop is not blocked by a
                    // status that would otherwise stay Running.
                    SetStatus(FeatureNames.DiskAnalyzer, FeatureStatus.Init);
                    throw;
                }
            }
            return ConvertToAnalyzeResult(result);
        }

        /// <summary>
        /// Returns the analysis the SDK last stored. It refuses to run while a scan is running or
        /// being cancelled.
        /// </summary>
        public AnalyzeResult GetScanResDiskAnalyzer()
        {
            if (CheckDiskAnalyzeStatus(FeatureStatus.Running) || CheckDiskAnalyzeStatus(FeatureStatus.Cancelling))
            {
                throw new Exception("Can't get analyze result because disk analyze is busy");
            }
            string retStr = "";
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to GetScanResDiskAnalyzer");
                retStr = this._diskAnalyzer.GetScanResDiskAnalyzer();
            }
            LogUtil.Logger.Debug("result from sdk (GetScanResDiskAnalyzer): " + retStr);
            var analyzeResult = ConvertToAnalyzeResult(retStr);
            // Only a non-empty successful result marks the feature Completed. Stopped, empty and
            // error results leave the status as it was.
            if (analyzeResult.ResultCode == AnalyzeResultCode.Success.ToString())
            {
                SetStatus(FeatureNames.DiskAnalyzer, FeatureStatus.Completed);
            }
            return analyzeResult;
        }

        /// <summary>
        /// Returns one of "cancelling", "taskFinished", "noTaskRunning", "success" or
        /// "stopSdkFailed". The caller reads these strings, so they must not change.
        /// </summary>
        public string StopAnalyzeDisk()
        {
            // A second Stop while the first is still pending returns at once and does not call the
            // SDK again.
            if (CheckDiskAnalyzeStatus(FeatureStatus.Cancelling))
            {
                return "cancelling";
            }
            if (CheckDiskAnalyzeStatus(FeatureStatus.Completed))
            {
                return "taskFinished";
            }
            // Init and Cancelled both land here as "noTaskRunning".
            if (!CheckDiskAnalyzeStatus(FeatureStatus.Running))
            {
                return "noTaskRunning";
            }
            // Cancelling is set before the SDK call so that a second Stop, or a GetScanRes call,
            // can see that a stop is under way.
            LogUtil.Logger.Debug("call sdk API to cancel analyze");
            SetStatus(FeatureNames.DiskAnalyzer, FeatureStatus.Cancelling);
            // Called without _apiLocker, because the running scan holds that lock for its whole
            // SDK call and taking it here would wait until the scan had already ended.
            string retStr = this._diskAnalyzer.StopAnalyzeDisk();
            LogUtil.Logger.Debug("result from sdk (StopAnalyzeDisk): " + retStr);
            // The scan may have finished while the SDK stop call was running. Holding this lock
            // lets its status win here.
            lock (_cancelLock)
            {
                // The scan finished normally before the stop took effect.
                if (CheckDiskAnalyzeStatus(FeatureStatus.Completed))
                {
                    LogUtil.Logger.Debug("Analyzer has already completed, return false");
                    return "taskFinished";
                }
                // The scan's own result already came back as "stopped".
                if (CheckDiskAnalyzeStatus(FeatureStatus.Cancelled))
                {
                    LogUtil.Logger.Debug("Analyzer has already received stopped status, return cancel true");
                    return "success";
                }
                // A stop result that is not JSON, or that has no "status" field, throws here and
                // leaves the status at Cancelling.
                var jObject = JObject.Parse(retStr);
                var isCancelSuccess = jObject["status"].ToString().ToLower().Equals("completed");
                // A failed stop puts the status back to Running, so the scan can be stopped again
                // or can finish normally.
                SetStatus(FeatureNames.DiskAnalyzer, isCancelSuccess ? FeatureStatus.Cancelled : FeatureStatus.Running);

                return isCancelSuccess ? "success" : "stopSdkFailed";
            }
        }

        /// <summary>
        /// Passes straight to the SDK without _apiLocker and without any status check.
        /// </summary>
        public string CloseSubMenu(string sCode)
        {
            LogUtil.Logger.Debug("call sdk API to CloseSubMenu");
            return this._sdkCommon.CloseSubMenu(sCode);
        }

        /// <summary>
        /// Publishes a full snapshot of every feature, not only the one that changed. Failures are
        /// logged and swallowed so that a status change never fails because of the event hub.
        /// </summary>
        private void OnUtilityStatusChanged()
        {
            Event eventArgs = new Event
            {
                Name = StatusChangedEvent,
                EventArgs = _utilityStatus.ToJson()
            };
            try
            {
                EventHelper.FireCustomEvent(eventArgs);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
            }
        }

        private bool CheckDiskAnalyzeStatus(FeatureStatus status)
        {
            return CheckStatus(status, FeatureNames.DiskAnalyzer);
        }

        /// <summary>
        /// Compares the stored status string with the enum name. An unknown feature name gives
        /// false rather than an error.
        /// </summary>
        private bool CheckStatus(FeatureStatus status, string featureName)
        {
            bool ret = false;
            lock (_statusLock)
            {
                var feature = _utilityStatus.FeatureList.Find(p => { return p.Name.Equals(featureName); });
                if (feature != null && feature.Status.Equals(status.ToString()))
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// featureName must match one of the three entries; otherwise Find returns null and reading
        /// Code throws.
        /// </summary>
        private string GetFeatureCode(string featureName)
        {
            lock (_statusLock)
            {
                return _utilityStatus.FeatureList.Find(p => { return p.Name.Equals(featureName); }).Code;
            }
        }

        /// <summary>
        /// returns false if the feature can not be found
        /// </summary>
        private bool SetStatus(string featureName, FeatureStatus status, FeatureContext? context = null)
        {
            // The status change, the log line and the event all happen inside the lock, so event
            // snapshots come out in the same order as the changes.
            lock (_statusLock)
            {
                var feature = _utilityStatus.FeatureList.Find(p => { return p.Name.Equals(featureName); });
                if (feature != null)
                {
                    feature.Status = status.ToString();
                    // A null context leaves the scan context in place, which DriveChanged and the
                    // client still read after the scan ends.
                    if (context != null)
                    {
                        feature.Context = context;
                    }
                    LogUtil.Logger.Info("UtilityStatus is:" + _utilityStatus.ToJson());
                    OnUtilityStatusChanged();
                    return true;
                }
                LogUtil.Logger.Warn("Can not find the feature: " + featureName);
                return false;
            }
        }
        /// <summary>
        /// Reads from the last stored disk analysis, so it is refused while a scan is running or
        /// being cancelled.
        /// </summary>
        public string GetSubCategoryList(string category)
        {
            if (CheckDiskAnalyzeStatus(FeatureStatus.Running) || CheckDiskAnalyzeStatus(FeatureStatus.Cancelling))
            {
                throw new Exception("Can't get file type infos because disk analyze is busy");
            }
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug($"call sdk API to GetSubCategory {category}");
                return this._diskAnalyzer.GetSubCategoryList(category);
            }
        }

        public string GetFileList(string fileType)
        {
            if (CheckDiskAnalyzeStatus(FeatureStatus.Running) || CheckDiskAnalyzeStatus(FeatureStatus.Cancelling))
            {
                throw new Exception("Can't get file type infos because disk analyze is busy");
            }
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug($"call sdk API to GetFileList {fileType}");
                return this._diskAnalyzer.GetFileList(fileType);
            }
        }

        public string DeleteFiles(string featureName, string filePaths)
        {
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to DeleteFiles");
                // GetFeatureCode takes _statusLock inside _apiLocker, the same order Reset uses,
                // so these two locks are always taken in one order.
                return this._sdkCommon.DeleteFiles(GetFeatureCode(featureName), filePaths);
            }
        }

        public string MoveFiles(string featureName, string filePaths, string targetFolder, string drivePath, string driveType)
        {
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to MoveFiles");
                return this._sdkCommon.MoveFiles(GetFeatureCode(featureName), filePaths, targetFolder, drivePath, driveType);
            }
        }

        /// <summary>
        /// Sets the feature back to Init. Because it takes _apiLocker, it waits for any SDK call in
        /// progress. It returns false for an unknown name.
        /// </summary>
        public bool Reset(string featureName)
        {
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug($"call sdk API to Reset status of {featureName}");
                return SetStatus(featureName, FeatureStatus.Init);
            }
        }

        /// <summary>
        /// Maps the SDK's disk-analysis JSON to an AnalyzeResult. A "stopped" code returns early
        /// with no categories. Otherwise zero-size categories are dropped and "Others" is moved to
        /// the end. For example, [Others 5, Video 10, Docs 0] becomes [Video 10, Others 5].
        /// </summary>
        private AnalyzeResult ConvertToAnalyzeResult(string strResult)
        {
            var jObject = JObject.Parse(strResult);
            if (jObject["code"].ToString().ToLower().Equals("stopped"))
            {
                return new AnalyzeResult()
                {
                    ResultCode = AnalyzeResultCode.Stopped.ToString(),
                    ResultDescription = $"Analyze result code is {jObject["code"]}"
                };
            }
            var categoryInfos = new List<CategoryItemInfo>();
            // A missing "list" field leaves the list empty. An empty JSON array parses to no
            // items. Either way a success code then becomes CategoryIsEmpty.
            if (!string.IsNullOrEmpty(jObject["list"]?.ToString()))
            {
                categoryInfos = JArray.Parse(jObject["list"].ToString()).Select(p => new CategoryItemInfo()
                {
                    Category = p["category"].ToString(),
                    Size = p["size"].Value<double>()
                }).Where(p => p.Size > 0).ToList();
            }
            // The match ignores case. Only the first "Others" entry is moved.
            var othersCategory = categoryInfos.FirstOrDefault(p => "Others".Equals(p.Category, StringComparison.OrdinalIgnoreCase));
            if (othersCategory != null && categoryInfos.Remove(othersCategory))
            {
                categoryInfos.Add(othersCategory);
            }
            // Success requires both the code "success" and at least one category left after
            // filtering; any other code becomes SDKError.
            return new AnalyzeResult()
            {
                ResultCode = jObject["code"].ToString().ToLower().Equals("success") ? (categoryInfos.Count == 0 ? AnalyzeResultCode.CategoryIsEmpty.ToString() : AnalyzeResultCode.Success.ToString()) : AnalyzeResultCode.SDKError.ToString(),
                CategoryInfos = categoryInfos,
                ResultDescription = $"Analyze result code is {jObject["code"]}"
            };
        }

        #endregion

        #region  DuplicateFileFinder
        /// <summary>
        /// A null from the SDK is returned as an empty string.
        /// </summary>
        public string GetDUFFCapability()
        {
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to GetDUFFCapability");
                return this._duplicateFileFinder.DuplicateInitialLoad() ?? string.Empty;
            }
        }

        /// <summary>
        /// Runs a duplicate-file scan synchronously on the calling thread. Unlike the other two
        /// scans it has no cancellation token, so only StopAnalyzeDuplicateFile can end it early.
        /// </summary>
        public ScanResult AnalyzeDuplicateFiles(string folder, string categoryFilters, List<string> categories)
        {
            if (CheckDuplicateFileFinderStatus(FeatureStatus.Running))
            {
                throw new Exception("Can not launch analyze again because analyze is in progress.");
            }
            // No FolderType is recorded, so DriveChanged skips this feature and never cancels it
            // when a drive is removed.
            SetStatus(FeatureNames.DuplicateFileFinder, FeatureStatus.Running, new FeatureContext() { ScannedInfo = new ScannedInfo() { Folders = new() { new FolderInfo { Name = folder, Label = DiskPathManager.GetDiskLabel(folder) } }, Categories = categories } });
            string retStr;
            // The try covers both the SDK call and the parsing, so either failure resets the
            // status to Init before it is rethrown.
            try
            {
                lock (_apiLocker)
                {
                    LogUtil.Logger.Debug($"call sdk API to AnalyzeDuplicateFiles {folder}, {categoryFilters}");
                    retStr = this._duplicateFileFinder.AnalyzeDuplicateFiles(folder, categoryFilters);
                    LogUtil.Logger.Debug("result from sdk (AnalyzeDuplicateFiles): " + retStr);
                }
                // Same handshake with the Stop method as in AnalyzeDisk: the side that takes this
                // lock second sees the status the first side set.
                lock (_cancelLock)
                {
                    var jObject = JObject.Parse(retStr);
                    // A stop that already succeeded forces the result to Stopped and leaves the
                    // status at Cancelled.
                    if (CheckDuplicateFileFinderStatus(FeatureStatus.Cancelled))
                    {
                        LogUtil.Logger.Debug("Already cancelled, update the code to stopped");
                        jObject["code"] = "stopped";
                        return ConvertToScanResult(jObject.ToString());
                    }
                    var status = jObject["code"].ToString().ToLower() == "stopped" ? FeatureStatus.Cancelled : FeatureStatus.Completed;
                    SetStatus(FeatureNames.DuplicateFileFinder, status);
                }
            }
            catch
            {
                SetStatus(FeatureNames.DuplicateFileFinder, FeatureStatus.Init);
                throw;
            }
            return ConvertToScanResult(retStr);
        }

        private bool CheckDuplicateFileFinderStatus(FeatureStatus status)
        {
            return CheckStatus(status, FeatureNames.DuplicateFileFinder);
        }

        /// <summary>
        /// Same sequence and return strings as StopAnalyzeDisk, applied to the duplicate-file
        /// feature.
        /// </summary>
        public string StopAnalyzeDuplicateFile()
        {
            if (CheckDuplicateFileFinderStatus(FeatureStatus.Cancelling))
            {
                return "cancelling";
            }
            if (CheckDuplicateFileFinderStatus(FeatureStatus.Completed))
            {
                return "taskFinished";
            }
            if (!CheckDuplicateFileFinderStatus(FeatureStatus.Running))
            {
                return "noTaskRunning";
            }
            LogUtil.Logger.Debug("call sdk API to cancel scan");
            SetStatus(FeatureNames.DuplicateFileFinder, FeatureStatus.Cancelling);
            // Called outside _apiLocker, which the running scan holds until it returns.
            string retStr = this._duplicateFileFinder.StopAnalyzeDuplicateFile();
            LogUtil.Logger.Debug("result from sdk (StopAnalyzeDuplicateFile): " + retStr);
            lock (_cancelLock)
            {
                if (CheckDuplicateFileFinderStatus(FeatureStatus.Completed))
                {
                    LogUtil.Logger.Debug("Analyzer has already completed, return false");
                    return "taskFinished";
                }
                if (CheckDuplicateFileFinderStatus(FeatureStatus.Cancelled))
                {
                    LogUtil.Logger.Debug("Analyzer has already received stopped status, return cancel true");
                    return "success";
                }
                var jObject = JObject.Parse(retStr);
                var isCancelSuccess = jObject["status"].ToString().ToLower().Equals("completed");
                SetStatus(FeatureNames.DuplicateFileFinder, isCancelSuccess ? FeatureStatus.Cancelled : FeatureStatus.Running);

                return isCancelSuccess ? "success" : "stopSdkFailed";
            }
        }

        /// <summary>
        /// Returns the SDK's last stored duplicate-file result and refuses to run while a scan is
        /// busy. Only a non-empty success marks the feature Completed.
        /// </summary>
        public ScanResult GetScanResDuplicateFiles()
        {
            if (CheckDuplicateFileFinderStatus(FeatureStatus.Running) || CheckDuplicateFileFinderStatus(FeatureStatus.Cancelling))
            {
                throw new Exception("Can't get scan result because duplicate file scan is busy");
            }
            //call sdk to get result
            string retStr;
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to GetScanResDuplicateFiles");
                retStr = this._duplicateFileFinder.GetScanResDuplicateFiles();
                LogUtil.Logger.Debug("result from sdk (GetScanResDuplicateFiles): " + retStr);
            }
            var scanResult = ConvertToScanResult(retStr);
            if (scanResult.ResultCode == AnalyzeResultCode.Success.ToString())
            {
                SetStatus(FeatureNames.DuplicateFileFinder, FeatureStatus.Completed);
            }
            return scanResult;
        }

        /// <summary>
        /// Maps duplicate-scan JSON to a ScanResult: one CategoryInfo per entry in "list", each
        /// with its parsed file list. Categories whose total size is zero or less are dropped even
        /// when they list files.
        /// </summary>
        private ScanResult ConvertToScanResult(string strResult)
        {
            var jObject = JObject.Parse(strResult);
            if (jObject["code"].ToString().ToLower().Equals("stopped"))
            {
                return new ScanResult()
                {
                    ResultCode = AnalyzeResultCode.Stopped.ToString(),
                    ResultDescription = $"Scan result code is {jObject["code"]}"
                };
            }
            var categoryInfos = new List<CategoryInfo>();
            // The "list" text is parsed again as an array. A missing field gives an empty category
            // list, which a success code turns into CategoryIsEmpty.
            if (!string.IsNullOrEmpty(jObject["list"]?.ToString()))
            {
                var dirList = JArray.Parse(jObject["list"].ToString());
                if (dirList != null && dirList.Count > 0)
                {
                    foreach (var item in dirList)
                    {
                        CategoryInfo categoryDetail = new CategoryInfo
                        {
                            Category = item["category"].ToString(),
                            TotalSize = item["totalsize"].Value<double>()
                        };
                        // Every category entry must have a "filelist" field. If the array is
                        // empty, FileList is left unset.
                        var fileList = JArray.Parse(item["filelist"].ToString());
                        if (fileList != null && fileList.Count > 0)
                        {
                            categoryDetail.FileList = fileList.Select(file => new DuplicateFileItem()
                            {
                                FileName = file["filename"].ToString(),
                                FilePath = file["filepath"].ToString(),
                                FileType = file["filetype"].ToString(),
                                FileExtension = file["fileextension"].ToString(),
                                Size = file["filesize"].Value<double>(),
                                OperatedState = file["filestatus"]?.ToString() ?? "none"
                            }).ToList();
                        }
                        // The filter uses the reported total size, not the number of files.
                        if (categoryDetail.TotalSize > 0)
                        {
                            categoryInfos.Add(categoryDetail);
                        }
                    }
                }
            }
            // ScannedLocation is null when the SDK omits "scanpath".
            return new ScanResult()
            {
                ResultCode = jObject["code"].ToString().ToLower().Equals("success") ? (categoryInfos.Count == 0 ? AnalyzeResultCode.CategoryIsEmpty.ToString() : AnalyzeResultCode.Success.ToString()) : AnalyzeResultCode.SDKError.ToString(),
                CategoryInfos = categoryInfos,
                ScannedLocation = jObject["scanpath"]?.ToString(),
                ResultDescription = $"Scan result code is {jObject["code"]}"
            };
        }
        #endregion DuplicateFileFinder

        #region LargeFileFinder

        /// <summary>
        /// Same flow as AnalyzeDisk: block on the SDK task or the token, then settle the status
        /// under _cancelLock. It returns the summary and the file items as a pair. size is passed
        /// to the SDK in megabytes.
        /// </summary>
        public ValueTuple<LffScanResult, List<LargeFileItem>> AnalyzeLargeFiles(string drivePath, string driveType, int size)
        {
            if (CheckLargeFileFinderStatus(FeatureStatus.Running))
            {
                throw new Exception("Can not launch analyze large file again because analyze is in progress.");
            }
            // drivePath may list several paths, and all of them are recorded for DriveChanged, but
            // only the first one is scanned.
            var folderInfos = drivePath.Split('|').Select(f => new FolderInfo() { Name = f, Label = DiskPathManager.GetDiskLabel(f) }).ToList();
            // Size is saved in the context along with the folders, for status listeners.
            SetStatus(FeatureNames.LargeFileFinder, FeatureStatus.Running, new FeatureContext() { ScannedInfo = new ScannedInfo() { Folders = folderInfos, FolderType = driveType, Size = size } });
            _LargeFileFinderCts = new CancellationTokenSource();
            var cancelToken = _LargeFileFinderCts.Token;
            //call sdk
            Task<string> task = Task.Run(() =>
            {
                lock (_apiLocker)
                {
                    LogUtil.Logger.Debug($"call sdk API to Analyze Large File {drivePath}, {driveType}, {size}");
                    // For example, drivePath "A|B" with size 100 scans only A, for files of 100
                    // MB.
                    string sdkResult = this._largeFileFinder.GetLargeFiles(folderInfos[0].Name, size, "MB");

                    LogUtil.Logger.Debug("result from sdk (GetLargeFiles): " + sdkResult);
                    return sdkResult;
                }
            });
            var tcs = new TaskCompletionSource<bool>();
            using (cancelToken.Register(() => tcs.TrySetResult(true)))
            {
                // Cancellation means a scanned drive was removed. The SDK task keeps holding
                // _apiLocker until it returns.
                if (Task.WhenAny(task, tcs.Task).GetAwaiter().GetResult() == tcs.Task)
                {
                    LogUtil.Logger.Debug("AnalyzeDisk was cancelled by external event");
                    SetStatus(FeatureNames.LargeFileFinder, FeatureStatus.Cancelled);

                    // Returns DriveNotExist with an empty file list, not a Stopped result.
                    return (new LffScanResult
                    {
                        ResultCode = AnalyzeResultCode.DriveNotExist.ToString(),
                        ResultDescription = "Drives not existed"

                    }, new List<LargeFileItem>()
                    );
                }

            }

            string result;
            // Serializes the finish of this scan with StopAnalyzeLargeFile's final check.
            lock (_cancelLock)
            {
                try
                {
                    result = task.GetAwaiter().GetResult();
                    var jObject = JObject.Parse(result);
                    if (CheckLargeFileFinderStatus(FeatureStatus.Cancelled))
                    {
                        LogUtil.Logger.Debug("Already cancelled, update the code to stopped");
                        jObject["code"] = "stopped";
                        return ConvertToBGFFScanResult(jObject.ToString());
                    }
                    // A missing "code" makes the whole expression null, so the status becomes
                    // Completed.
                    var status = jObject["code"]?.ToString().ToLower() == "stopped" ? FeatureStatus.Cancelled : FeatureStatus.Completed;
                    SetStatus(FeatureNames.LargeFileFinder, status);
                }
                catch
                {
                    SetStatus(FeatureNames.LargeFileFinder, FeatureStatus.Init);
                    throw;
                }
            }
            return ConvertToBGFFScanResult(result);
        }

        public ValueTuple<LffScanResult, List<LargeFileItem>> GetScanResLargeFiles()
        {
            if (CheckLargeFileFinderStatus(FeatureStatus.Running) || CheckLargeFileFinderStatus(FeatureStatus.Cancelling))
            {
                throw new Exception("Can't get scan result because large file scan is busy");
            }
            string retStr;
            lock (_apiLocker)
            {
                LogUtil.Logger.Debug("call sdk API to GetScanResBigFile");
                retStr = this._largeFileFinder.GetScanResBigFile();
                LogUtil.Logger.Debug("result from sdk (GetScanResBigFile): " + retStr);
            }
            var (scanRes, largeFiles) = ConvertToBGFFScanResult(retStr);
            if (scanRes.ResultCode == AnalyzeResultCode.Success.ToString())
            {
                SetStatus(FeatureNames.LargeFileFinder, FeatureStatus.Completed);
            }
            return (scanRes, largeFiles);
        }

        /// <summary>
        /// Maps large-file JSON to a summary plus a file list. A "stopped" code returns an empty
        /// list. No size filter is applied, and the SDK's "filetype" field fills FileExtension.
        /// </summary>
        private ValueTuple<LffScanResult, List<LargeFileItem>> ConvertToBGFFScanResult(string strResult)
        {
            var fileItems = new List<LargeFileItem>();
            var jObject = JObject.Parse(strResult);
            if (jObject["code"].ToString().ToLower().Equals("stopped"))
            {
                return (new LffScanResult()
                {
                    ResultCode = AnalyzeResultCode.Stopped.ToString(),
                    ResultDescription = $"Scan result code is {jObject["code"]}"
                }, fileItems);
            }

            if (!string.IsNullOrEmpty(jObject["list"]?.ToString()))
            {
                // A missing "filestatus" field becomes "none".
                fileItems = JArray.Parse(jObject["list"].ToString()).Select(p => new LargeFileItem()
                {
                    FileName = p["filename"].ToString(),
                    FilePath = p["filepath"].ToString(),
                    FileExtension = p["filetype"].ToString(),
                    Size = p["filesize"].Value<double>(),
                    OperatedState = p["filestatus"]?.ToString() ?? "none"
                }).ToList();
            }
            // Success requires the code "success" and at least one file; otherwise the result is
            // CategoryIsEmpty or SDKError.
            return (new LffScanResult()
            {
                ResultCode = jObject["code"].ToString().ToLower().Equals("success") ? fileItems.Count == 0 ? AnalyzeResultCode.CategoryIsEmpty.ToString() : AnalyzeResultCode.Success.ToString() : AnalyzeResultCode.SDKError.ToString(),
                ResultDescription = $"Analyze result code is {jObject["code"]}"
            }, fileItems);
        }

        /// <summary>
        /// Same sequence and return strings as StopAnalyzeDisk, applied to the large-file feature.
        /// </summary>
        public string StopAnalyzeLargeFile()
        {
            if (CheckLargeFileFinderStatus(FeatureStatus.Cancelling))
            {
                return "cancelling";
            }
            if (CheckLargeFileFinderStatus(FeatureStatus.Completed))
            {
                return "taskFinished";
            }
            if (!CheckLargeFileFinderStatus(FeatureStatus.Running))
            {
                return "noTaskRunning";
            }
            LogUtil.Logger.Debug("call sdk API to cancel scan");
            SetStatus(FeatureNames.LargeFileFinder, FeatureStatus.Cancelling);
            // Called without _apiLocker for the same reason as the other Stop methods.
            string retStr = this._largeFileFinder.StopAnalyzeBigFile();
            LogUtil.Logger.Debug("result from sdk (StopAnalyzeBigFile): " + retStr);
            // The large-file scan settles its status under this same lock, so only one side
            // decides the final state.
            lock (_cancelLock)
            {
                if (CheckLargeFileFinderStatus(FeatureStatus.Completed))
                {
                    LogUtil.Logger.Debug("Analyzer has already completed, return false");
                    return "taskFinished";
                }
                if (CheckLargeFileFinderStatus(FeatureStatus.Cancelled))
                {
                    LogUtil.Logger.Debug("Analyzer has already received stopped status, return cancel true");
                    return "success";
                }
                var jObject = JObject.Parse(retStr);
                var isCancelSuccess = jObject["status"].ToString().ToLower().Equals("completed");
                SetStatus(FeatureNames.LargeFileFinder, isCancelSuccess ? FeatureStatus.Cancelled : FeatureStatus.Running);

                return isCancelSuccess ? "success" : "stopSdkFailed";
            }
        }

        private bool CheckLargeFileFinderStatus(FeatureStatus status)
        {
            return CheckStatus(status, FeatureNames.LargeFileFinder);
        }
        #endregion

        /// <summary>
        /// Cancels any running drive-based scan whose recorded drives are not all still present.
        /// For example, if scanned drives A and B are recorded and only A is still present, the
        /// scan is cancelled.
        /// </summary>
        public void DriveChanged()
        {
            // The keys of the label map are the drive names that the scanned folder names are
            // compared against.
            var latestDrives = DiskPathManager.GetAllDriveLabels().Keys.ToList();
            LogUtil.Logger.Debug("Drive Changed: " + string.Join(",", latestDrives));
            // Walks the list without _statusLock; each status check inside takes the lock on its
            // own.
            foreach (var feature in _utilityStatus.FeatureList)
            {
                var featureType = feature.Context?.ScannedInfo?.FolderType;
                var scannedDrives = feature.Context?.ScannedInfo?.Folders?.Select(p => p.Name)?.ToList();

                // Only features with a FolderType other than "Folder", at least one scanned path
                // and a Running status qualify. The duplicate finder records no FolderType, so it
                // never qualifies.
                if (!string.IsNullOrEmpty(featureType) && scannedDrives != null && scannedDrives.Count != 0 && featureType != "Folder" && CheckStatus(FeatureStatus.Running, feature.Name))
                {
                    // A scan is cancelled if any of its paths is missing from the current drive
                    // list.
                    if (!scannedDrives.All(s => latestDrives.Contains(s)))
                    {
                        //drive has been removed
                        CancelScanning(feature.Name);
                    }
                }

            }
        }

        /// <summary>
        /// Handles only the disk analyzer and the large-file finder. Other names are logged and
        /// ignored.
        /// </summary>
        private void CancelScanning(string featureName)
        {
            LogUtil.Logger.Debug($"CancelScanning: " + featureName);
            if (featureName == FeatureNames.DiskAnalyzer)
            {
                // Cancelling first releases the caller blocked in AnalyzeDisk, which then marks
                // the feature Cancelled. StopAnalyzeDisk then asks the SDK to end the background
                // call, and its return value is discarded.
                _diskAnalyzerCts?.Cancel();
                LogUtil.Logger.Debug("Begin Stop Disk Analyzer: " + featureName);
                StopAnalyzeDisk();
            }
            else if (featureName == FeatureNames.LargeFileFinder)
            {
                // Same two steps for the large-file scan: release the blocked caller, then ask the
                // SDK to stop.
                _LargeFileFinderCts?.Cancel();
                StopAnalyzeLargeFile();
            }
        }
    }
}
