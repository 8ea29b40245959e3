/*
 * Serves a disk-analysis feature: it reports storage by category and the logical drives, checks a
 * folder the user picks in a dialog, starts and cancels a disk scan, pages through the scanned
 * file list, and opens, moves or deletes files. Most data comes from sdkAgent as JSON strings,
 * which Json.NET parses into result objects. Exceptions are logged and returned as failed result
 * objects, not rethrown. analyzeTask and cancelTask coordinate scanning and cancelling, the two
 * scope caches remember what the last scan covered, and cacheFiles keeps one file type's list in
 * memory for paging. Calling GetAnalyzeResult before any LaunchAnalyze rebuilds the last result
 * from persisted settings.
 */
using Evritra.VantageService.Utilities;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json.Linq;
using SmartPerformanceUserAddin.Helpers;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using static System.Math;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Windows.Data.Json;

namespace SmartPerformanceUserAddin.Service
    {
    /// <summary>
    /// All public methods block their caller until they have a result, except DeleteFiles and
    /// MoveFiles, which hand back a running task.
    /// </summary>
    public class DiskAnalyzer : SmartUtilityBase, IDiskAnalyze
        {
        #region ===== Fields =====
        /// <summary>
        /// Cloud setting whose value is parsed as a JSON array of path fragments; each one is
        /// prefixed with the drive root of the selected folder before comparison, so it only
        /// applies to drives other than C.
        /// </summary>
        private readonly string settingkey_ExcludeFolders = @"SmartPerformanceAddin.DiskAnalyze.ExcludeFolders";
        /// <summary>
        /// Cloud setting whose value is parsed as a JSON array of full paths; a folder on drive C
        /// passes validation only if it matches one of them.
        /// </summary>
        private readonly string settingkey_IncludeFolders = @"SmartPerformanceAddin.DiskAnalyze.IncludeFolders";
        /// <summary>
        /// Key is the file type last fetched by GetFiles and Value is that type's full list. The
        /// default pair has a null key and a null list, which is why the list is read through
        /// Value?.
        /// </summary>
        private KeyValuePair<string, List<FileItem>> cacheFiles = new KeyValuePair<string, List<FileItem>>();
        /// <summary>
        /// Folders of the last scan joined with '|'. LaunchAnalyze sets it, GetAnalyzeResult
        /// restores it from settings, and MoveFiles passes it to MoveFilesBySDK.
        /// </summary>
        private string analyzeFoldersCache = null;
        /// <summary>
        /// Either "Folder", meaning the scanned entries are full paths, or another value whose
        /// entries are drive letters.
        /// </summary>
        private string analyzeFolderTypeCache = null;
        /// <summary>
        /// Guards the creation of analyzeTask so that only one scan starts at a time.
        /// </summary>
        private readonly object analyzeTaskLock = new object();
        /// <summary>
        /// Guards the creation of getPCStorageTask so that concurrent callers share a single sdk
        /// call.
        /// </summary>
        private readonly object getPCStorageTaskLock = new object();
        /// <summary>
        /// The running or most recent scan. It stays null until the first LaunchAnalyze on this
        /// instance, and GetAnalyzeResult uses that null to choose the persisted-result path.
        /// </summary>
        private Task<AnalyzeResult> analyzeTask = null;
        /// <summary>
        /// Callers add their progress callback only while they block on the scan, and remove it
        /// afterwards.
        /// </summary>
        private event Action<AnalyzeProgress> analyzeProgressEvent;
        /// <summary>
        /// Milliseconds, so 3 seconds, for the bounded waits between a cancel and a scan.
        /// </summary>
        private const int TASK_TIMEOUT = 3000;
        /// <summary>
        /// The last stop request sent to the sdk. LaunchAnalyze waits briefly on it, and
        /// GetCancelResult reports its outcome.
        /// </summary>
        private Task<CancelAnalyzeResult> cancelTask = null;
        private Task<GetPCStorageResult> getPCStorageTask = null;
        #endregion
        /// <summary>
        /// Uses double-checked creation so that overlapping callers all wait on the same task and
        /// receive the same result object, instead of each calling the sdk.
        /// </summary>
        public GetPCStorageResult GetPCStorage()
            {
            // This check runs without the lock, so when a call is already in flight the method
            // goes straight to waiting on it.
            if(getPCStorageTask == null || getPCStorageTask.IsCompleted)
                {
                lock(getPCStorageTaskLock)
                    {
                    // Checked again inside the lock, because another thread may have created the
                    // task after the first check.
                    if(getPCStorageTask == null || getPCStorageTask.IsCompleted)
                        {
                        getPCStorageTask = Task.Run(() =>
                                {
                                try
                                    {
                                    // The sdk returns a JSON array of objects with "category" and
                                    // "size" fields.
                                    var result = sdkAgent.GetPCStorage();
                                    LogUtil.Logger.Debug("result from sdk (GetPCStorage): " + result);
                                    // Zero and negative sizes are dropped. For example,
                                    // [{"category":"A","size":0},{"category":"B","size":12.5}]
                                    // becomes the single item B of size 12.5.
                                    List<StorageItemInfo> storageItemInfos = (from p in JArray.Parse(result)
                                                                              select new StorageItemInfo
                                                                                  {
                                                                                  Category = p["category"].ToString(),
                                                                                  Size = p["size"].Value<double>()
                                                                                  }).Where(p => p.Size > 0).ToList();
                                    // Success means at least one category was left after the
                                    // filter; an all-zero response gives Result false with an
                                    // empty list.
                                    return new GetPCStorageResult()
                                        {
                                        Result = storageItemInfos.Count > 0,
                                        StorageInfos = storageItemInfos
                                        };
                                    }
                                catch(Exception ex)
                                    {
                                    // Sdk errors and parse errors, such as a missing field, both
                                    // end up here and are returned as Result false with the
                                    // message.
                                    LogUtil.Logger.Error(ex.Message);
                                    return new GetPCStorageResult()
                                        {
                                        Result = false,
                                        ResultDescription = ex.Message,
                                        };
                                    }
                                });
                        LogUtil.Logger.Info($"Has created GetPCStorageTask(TaskId:{getPCStorageTask?.Id}).");
                        }
                    }
                }
            LogUtil.Logger.Info($"Waiting for GetPCStorageTask(TaskId:{getPCStorageTask?.Id}) complete...");
            // The wait happens outside the lock, so the lock only serialises creation and never
            // blocks callers for the length of the sdk call.
            getPCStorageTask?.Wait();
            LogUtil.Logger.Info($"GetPCStorageTask(TaskId:{getPCStorageTask?.Id}) has completed");
            return getPCStorageTask?.Result;
            }

        /// <summary>
        /// Reads drives straight from WMI rather than through sdkAgent.
        /// </summary>
        public GetDriversResult GetDriversByLocal()
            {
            try
                {
                LogUtil.Logger.Debug("get drivers info by local");
                List<DriverItemInfo> driverInfos = new List<DriverItemInfo>();
                // Win32_LogicalDisk returns one row per logical drive, including removable and
                // network drives.
                using(var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk"))
                    {
                    foreach(ManagementObject disk in searcher.Get())
                        {
                        // In Win32_LogicalDisk, DriveType 2 is a removable disk. It is used below
                        // to label unnamed drives as "USB Drive" and any other unnamed drive as
                        // "Local Disk".
                        string driveType = disk["DriveType"].ToString();
                        DriverItemInfo driverInfo = new DriverItemInfo
                            {
                            Name = disk["DeviceID"].ToString().Trim().Substring(0, 1),
                            //Compatible with Win7
                            Label = string.IsNullOrEmpty(disk["VolumeName"]?.ToString()) ? (driveType.Equals("2") ? "USB Drive" : "Local Disk") : disk["VolumeName"].ToString(),
                            AvailableSize = Round((Convert.ToDouble(disk["FreeSpace"]) / 1024), 2),
                            TotalSize = Round((Convert.ToDouble(disk["Size"]) / 1024), 2)
                            };
                        driverInfos.Add(driverInfo);
                        }
                    }
                LogUtil.Logger.Debug("result of getDriversByLocal: " + string.Join(",",driverInfos));
                // Result is true when WMI returned at least one drive.
                return new GetDriversResult()
                    {
                    Result = driverInfos.Count != 0,
                    DriverInfos = driverInfos
                    };
                }
            catch(Exception ex)
                {
                // A WMI failure, or a drive row missing DeviceID or DriveType, discards the whole
                // list.
                LogUtil.Logger.Error(ex.Message);
                return new GetDriversResult()
                    {
                    Result = false,
                    ResultDescription = ex.Message,
                    };
                }
            }

        /// <summary>
        /// Runs on the thread pool. A null request, or one with no files, returns a default result
        /// without contacting the sdk.
        /// </summary>
        public Task<DeleteFilesResult> DeleteFiles(DeleteFilesRequest request)
            {
            return Task.Run(() =>
            {
                DeleteFilesResult deleteFilesResult = new DeleteFilesResult();
                // If request is null the first test is already true, so the second test is never
                // evaluated.
                if(request?.Files == null || request?.Files.Length == 0)
                    {
                    return deleteFilesResult;
                    }
                deleteFilesResult = this.DeleteFilesBySDK(FeatureNames.DiskAnalyzer, request);
                // Only files whose deletion succeeded are removed from the cached list, matched by
                // FullName against each result's File. This keeps GetFiles paging consistent
                // without fetching the list again; Value? skips this when nothing is cached.
                cacheFiles.Value?.RemoveAll(p => deleteFilesResult.ResultList.Any(q => q.File == p.FullName && q.Result));
                return deleteFilesResult;
                });
            }

        /// <summary>
        /// Runs on the thread pool, and returns an empty result for a null or empty request, the
        /// same way DeleteFiles does.
        /// </summary>
        public Task<MoveFilesResult> MoveFiles(MoveFilesRequest request)
            {
            return Task.Run(() =>
                {
                MoveFilesResult moveFilesResult = new MoveFilesResult();
                if(request?.Files == null || request?.Files.Length == 0)
                    {
                    return moveFilesResult;
                    }
                // Passes the last scan's folders and folder type, so a restored or new scan scope
                // must already be set by LaunchAnalyze or GetAnalyzeResult.
                moveFilesResult = this.MoveFilesBySDK(FeatureNames.DiskAnalyzer, request, analyzeFoldersCache, analyzeFolderTypeCache);
                // Unlike DeleteFiles, the whole cache is cleared, so the next GetFiles call
                // fetches the list from the sdk again.
                cacheFiles = new KeyValuePair<string, List<FileItem>>();
                return moveFilesResult;
                });
            }

        /// <summary>
        /// Opens Explorer on the parent directory of request.File. Result is true only when that
        /// directory exists and the process started.
        /// </summary>
        public OpenFileLocationResult OpenFileLocation(OpenFileLocationRequest request)
            {
            bool result = false;
            string resultDescription = "OpenFileLocation fail";
            try
                {
                // For a root path such as "C:\" GetDirectoryName returns null, and
                // Directory.Exists(null) is false, so the result stays "OpenFileLocation fail".
                string targetFolder = Path.GetDirectoryName(request.File);
                if(Directory.Exists(targetFolder))
                    {
                    // The argument always ends with a separator; for example "C:\Users\a" becomes
                    // "C:\Users\a\".
                    if(!targetFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                        {
                        targetFolder += Path.DirectorySeparatorChar;
                        }
                    Process.Start(new ProcessStartInfo
                        {
                        FileName = "explorer.exe",
                        Arguments = targetFolder,
                        UseShellExecute = true,
                        });
                    result = true;
                    resultDescription = "OpenFileLocation success";
                    LogUtil.Logger.Debug("OpenFileLocation success");
                    }
                }
            catch(Exception ex)
                {
                LogUtil.Logger.Error(ex.Message);
                resultDescription = ex.Message;
                }
            // When the directory does not exist, no exception is raised, and the caller gets
            // Result false with the default description.
            return new OpenFileLocationResult(true)
                {
                Result = result,
                ResultDescription = resultDescription
                };
            }

        /// <summary>
        /// Opens the file with its associated application through ShellExecuteW. A missing file is
        /// reported in the description instead of throwing.
        /// </summary>
        public OpenFileResult OpenFile(OpenFileRequest request)
            {
            bool result = false;
            string resultDescription = "OpenFile fail";
            try
                {
                if(File.Exists(request.File))
                    {
                    // ShellExecute returns a value greater than 32 on success. The last argument 1
                    // is SW_SHOWNORMAL. On failure the description stays "OpenFile fail".
                    result = NativeMethod.ShellExecuteW(IntPtr.Zero, "open", request.File, null, null, 1) > 32;
                    if(result)
                        {
                        resultDescription = "OpenFile success";
                        }
                    }
                else
                    {
                    result = false;
                    resultDescription = $"{request.File} is not exist";
                    }
                }
            catch(Exception ex)
                {
                LogUtil.Logger.Error(ex.Message);
                resultDescription = ex.Message;
                }
            return new OpenFileResult(true)
                {
                Result = result,
                ResultDescription = resultDescription
                };
            }

        /// <summary>
        /// Shows the folder dialog on its own thread and blocks until that thread ends. An Ok pick
        /// is then validated, and the picked or failed outcome is returned.
        /// </summary>
        public SelectFolderResult SelectFolder()
            {
            SelectFolderResult finalResult = null;
            // Both the success path and the catch assign finalResult, so the thread always leaves
            // a result behind.
            Thread thread = new Thread(() =>
            {
            try
               {
               //This is a workaround to get the current foreground top window,
               //which is to help invoke the file dialog at front.
               //If there is no foreground top windows (Process handle is 0, there is no hwnd window),
               //then get the desktop window.
               //Logic:
               //get the foreground window -> 
               //    check foreground window
               //      is hwnd valid ->
               //      is foreground window hwnd valid
               //use the desktop window to replace if any invalid.
               IntPtr hwndOwner = WindowsHelper.GetForegroundWindow();

                // A foreground window whose process handle cannot be resolved is treated as
                // unusable, and the desktop window owns the dialog instead.
                if (WindowsHelper.GetProcessHandleFromHwnd(hwndOwner) == IntPtr.Zero
                    || hwndOwner == IntPtr.Zero)
                    {
                    //The foreground is not valid, use the desktop window instead.
                    hwndOwner = WindowsHelper.GetDesktopWindow();
                    }

                // The dialog is owned by the chosen window so that it appears in front of it.
                SelectFolderResult fileDialogResultInfo = this.InvokeOpenFileDialog(hwndOwner);
                // Only an Ok pick is validated; a cancelled dialog is returned unchanged.
                if (fileDialogResultInfo.ResultCode.Equals(SelectFolderResultCode.Ok.ToString()))
                    {
                    // Passed by ref so that validation can rewrite ResultCode and
                    // ResultDescription on the same object.
                    this.ValidateSelectFolder(ref fileDialogResultInfo);
                    }
                finalResult = fileDialogResultInfo;
                LogUtil.Logger.Debug($"SelectFolder thread end.");
                }
            catch (Exception ex)
                {
                LogUtil.Logger.Error(ex.Message);
                finalResult = new SelectFolderResult()
                    {
                    ResultCode = SelectFolderResultCode.UnknownError.ToString(),
                    ResultDescription = ex.Message
                    };
                }
            });
            // The shell's common file dialog is a COM object that needs a single-threaded
            // apartment, which must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
			thread.Start();

            // Starting one second after launch and then every second, this logs the thread state
            // and aborts the thread once finalResult is set.
            var timer = new Timer(new TimerCallback((object state) =>
            {
                LogUtil.Logger.Debug($"SelectFolder thread state:{thread.ThreadState},has result:{finalResult != null}");
                if (finalResult != null)
                    {
                    thread.Abort();
                    }
            }), null, 1000, 1000);

            try
                {
                // Blocks the caller until the dialog thread ends. An exception from the join is
                // only logged, and whatever finalResult holds is returned.
                thread.Join();
                }
            catch(Exception ex)
                {
                LogUtil.Logger.Warn(ex.Message);
                }
            // Disposing the timer stops further callbacks after the thread has ended.
            timer?.Dispose();
            LogUtil.Logger.Debug($"SelectFolder thread join end.");

            return finalResult;
            }

        /// <summary>
        /// Runs the checks in a fixed order. The first one that fails sets its code and description
        /// and returns; a folder passing every check keeps the Ok code. DiskLabel is filled in
        /// whatever the outcome.
        /// </summary>
        private void ValidateSelectFolder(ref SelectFolderResult result)
            {
            result.DiskLabel = DiskPathManager.GetDiskLabel(result.Folder);
            // A whole drive is reported as Drive and is not checked further.
            if(WindowsHelper.IsRootPath(result.Folder))
                {
                result.ResultCode = SelectFolderResultCode.Drive.ToString();
                result.ResultDescription = $"Folder '{result.Folder}' is drive";
                return;
                }
            // Reduces the path to an upper-case drive letter; for example "d:\Data" gives "d:\",
            // then "d:", then "d", then "D".
            string root = Path.GetPathRoot(result.Folder).Trim(Path.DirectorySeparatorChar).Trim(':').ToUpper();
            // Drive C works as an allowlist, where the folder must match an include entry, and
            // every other drive works as a blocklist of exclude entries.
            if(string.Equals(root, "C"))
                {
                if(!IsInIncludeFolders(result.Folder))
                    {
                    result.ResultCode = SelectFolderResultCode.Exclude.ToString();
                    result.ResultDescription = $"Folder '{result.Folder}' is not include in C Drive";
                    return;
                    }
                }
            else
                {
                if(IsInExcludeFolders(result.Folder, root))
                    {
                    result.ResultCode = SelectFolderResultCode.Exclude.ToString();
                    result.ResultDescription = $"Folder '{result.Folder}' is exclude in {root} Drive";
                    return;
                    }
                }

            // The empty-folder check runs before the symbolic-link check, so an empty linked
            // folder is reported as Empty.
            if(WindowsHelper.IsEmptyFolder(result.Folder))
                {
                result.ResultCode = SelectFolderResultCode.Empty.ToString();
                result.ResultDescription = $"Folder '{result.Folder}' is empty";
                return;
                }
            LogUtil.Logger.Debug($"Check symbolic.");
            if (WindowsHelper.IsSymbolicLink(result.Folder))
                {
                result.ResultCode = SelectFolderResultCode.SymbolLink.ToString();
                result.ResultDescription = $"Folder '{result.Folder}' is has symbol link";
                return;
                }
            }

        /// <summary>
        /// Returns false when the setting does not parse as a JSON array, so in that case every
        /// folder on C is rejected.
        /// </summary>
        private bool IsInIncludeFolders(string folder)
            {
            if(JsonArray.TryParse(AddinCloudSettingsAgent.GetSetting(settingkey_IncludeFolders), out JsonArray includeFolders))
                {
                foreach(IJsonValue included in includeFolders)
                    {
                    // Returns true at the first entry for which ComparePath reports the
                    // EqualOrInclude relation with the selected folder.
                    if(WindowsHelper.ComparePath(included.GetString(), folder, PathRelation.EqualOrInclude))
                        {
                        return true;
                        }
                    }
                }
            return false;
            }

        /// <summary>
        /// Returns false when the setting does not parse as a JSON array, so in that case no folder
        /// on another drive is excluded.
        /// </summary>
        private bool IsInExcludeFolders(string folder,string root)
            {
            if(JsonArray.TryParse(AddinCloudSettingsAgent.GetSetting(settingkey_ExcludeFolders), out JsonArray excludeFolders))
                {
                foreach(IJsonValue exclude in excludeFolders)
                    {
                    string path = exclude.GetString();
                    // Entries are relative to the drive; for example "Temp" with root "D" becomes
                    // "D:\Temp".
                    path = $"{root}:{Path.DirectorySeparatorChar}{path}";
                    if(WindowsHelper.ComparePath(path, folder, PathRelation.EqualOrInclude))
                        {
                        return true;
                        }
                    }
                }
            return false;
            }

        /// <summary>
        /// Shows a single-selection folder picker. An owner of IntPtr.Zero uses the parameterless
        /// ShowDialog overload.
        /// </summary>
        private SelectFolderResult InvokeOpenFileDialog(IntPtr ownerWindow = default)
            {
            CommonOpenFileDialog commonOpenFileDialog = new CommonOpenFileDialog();
            commonOpenFileDialog.IsFolderPicker = true;
            commonOpenFileDialog.Multiselect = false;
            LogUtil.Logger.Debug("Start select folder.");
            var dialogResult = ownerWindow == IntPtr.Zero ? commonOpenFileDialog.ShowDialog() : commonOpenFileDialog.ShowDialog(ownerWindow);
            LogUtil.Logger.Debug($"End select folder | CommonFileDialogResult = {dialogResult}.");
            SelectFolderResult result = new SelectFolderResult();
            // Any outcome other than Ok is reported as Cancelled.
            if(dialogResult == CommonFileDialogResult.Ok)
                {
                result.ResultCode = SelectFolderResultCode.Ok.ToString();
                result.Folder = commonOpenFileDialog.FileName;
                }
            else
                {
                result.ResultCode = SelectFolderResultCode.Cancelled.ToString();
                result.ResultDescription = "Has canceled to select a folder.";
                }
            return result;
            }

        /// <summary>
        /// Runs one scan at a time and blocks until it finishes. A caller that arrives while a scan
        /// task is running fails at once with OtherError. A caller that passed the outer check just
        /// as another call took the lock waits for the lock; because the lock is held until the
        /// result is read, it then finds that task completed and starts a scan of its own.
        /// </summary>
        public AnalyzeResult LaunchAnalyze(LaunchAnalyzeRequest request,Action<AnalyzeProgress> progressCallback = null)
            {
            AnalyzeResult analyzeResult = null;
            if(this.analyzeTask == null || this.analyzeTask.IsCompleted)
                {
                lock(this.analyzeTaskLock)
                    {
                    if(this.analyzeTask == null || this.analyzeTask.IsCompleted)
                        {
                        // Waits up to 3 seconds for a pending stop request, so that it does not
                        // overlap the new scan.
                        if(cancelTask != null && !cancelTask.IsCompleted)
                            {
                            cancelTask.Wait(TASK_TIMEOUT);
                            }
                        // Adding a null callback leaves the event unchanged, so progressCallback
                        // may be omitted.
                        analyzeProgressEvent += progressCallback;
                        analyzeTask = Task.Run(() =>
                        {
                            try
                                {
                                // Marks the stored result as reset before scanning. If this scan
                                // fails or is stopped, GetAnalyzeResult treats the persisted
                                // result as expired; only a successful scan sets the flag back to
                                // "false".
                                AddinSettingWrapper.Write("DSAZLastScanResultIsReset", "true");
                                // Drops any file list from an earlier scan, so GetFiles fetches
                                // again.
                                cacheFiles = new KeyValuePair<string, List<FileItem>>();
                                // For example, folders ["C","D"] become "C|D". A null Folders
                                // makes string.Join throw, which ends in OtherError.
                                string folders = string.Join("|", request.Folders);
                                // The scope caches are set before validation, so they follow this
                                // request even when validation fails and no scan runs.
                                analyzeFoldersCache = folders;
                                analyzeFolderTypeCache = request.FolderType;
                                // With "Folder", each entry is a full path, checked in turn for
                                // existence, emptiness and symbolic links; the first failure
                                // returns without calling the sdk.
                                if(string.Equals("Folder", request.FolderType, StringComparison.OrdinalIgnoreCase))
                                    {
                                    foreach(string folder in request.Folders)
                                        {
                                        if(!Directory.Exists(folder))
                                            {
                                            return new AnalyzeResult()
                                                {
                                                ResultCode = AnalyzeResultCode.FolderNotExist.ToString(),
                                                ResultDescription = $"'{folder}' not exist."
                                                };
                                            }
                                        if(WindowsHelper.IsEmptyFolder(folder))
                                            {
                                            return new AnalyzeResult()
                                                {
                                                ResultCode = AnalyzeResultCode.FolderIsEmpty.ToString(),
                                                ResultDescription = $"'{folder}' is empty"
                                                };
                                            }
                                        if(WindowsHelper.IsSymbolicLink(folder))
                                            {
                                            return new AnalyzeResult()
                                                {
                                                ResultCode = AnalyzeResultCode.HasSymbolLink.ToString(),
                                                ResultDescription = $"'{folder}' has symbolic link."
                                                };
                                            }
                                        }
                                    }
                                else
                                    {
                                    // Otherwise each entry is a drive letter and is turned into a
                                    // root; for example "D" becomes "D:\".
                                    foreach(string folder in request.Folders)
                                        {
                                        if(!Directory.Exists(folder + ":" + Path.DirectorySeparatorChar))
                                            {
                                            return new AnalyzeResult()
                                                {
                                                ResultCode = AnalyzeResultCode.DriveNotExist.ToString(),
                                                ResultDescription = $"Drive '{folder}' not exist."
                                                };
                                            }
                                        if(WindowsHelper.IsEmptyFolder(folder + ":" + Path.DirectorySeparatorChar))
                                            {
                                            return new AnalyzeResult()
                                                {
                                                ResultCode = AnalyzeResultCode.FolderIsEmpty.ToString(),
                                                ResultDescription = $"'{folder}' is empty"
                                                };
                                            }
                                        }
                                    }

                                // The scan itself happens in the sdk. Only a Success code updates
                                // the persisted time, reset flag and scope.
                                AnalyzeResult analyzeResult = sdkAgent.AnalyzeDisk(folders, request.FolderType);
                                if(analyzeResult.ResultCode == AnalyzeResultCode.Success.ToString())
                                    {
                                    TimestampManager.SaveCurrentTime("DSAZLastScanTime");
                                    AddinSettingWrapper.Write("DSAZLastScanResultIsReset", "false");
                                    //cache folders and folderType
                                    AddinSettingWrapper.Write("DSAZLastScanLocationType", analyzeFolderTypeCache);
                                    AddinSettingWrapper.Write("DSAZLastScanLocation", analyzeFoldersCache);
                                    }
                                // The scanned folders and their labels are attached to every sdk
                                // result, whether or not it succeeded.
                                List<FolderInfo> folderInfos = (from f in request.Folders
                                                                select new FolderInfo()
                                                                    {
                                                                    Name = f,
                                                                    Label = DiskPathManager.GetDiskLabel(f)
                                                                    }).ToList();
                                analyzeResult.ScannedInfo = new ScannedInfo()
                                    {
                                    Folders = folderInfos,
                                    FolderType = request.FolderType
                                    };

                                return analyzeResult;
                                }
                            catch(Exception ex)
                                {
                                // Any exception, including one from the sdk call or from label
                                // lookup, becomes OtherError.
                                LogUtil.Logger.Error(ex.Message);
                                return new AnalyzeResult()
                                    {
                                    ResultCode = AnalyzeResultCode.OtherError.ToString(),
                                    ResultDescription = ex.Message,
                                    };
                                }
                        });

                        // The using block keeps the callback subscribed while the scan runs; when
                        // the block ends, DisposeAction holds the lambda that unsubscribes it.
                        using(new DisposeAction(() => { this.analyzeProgressEvent -= progressCallback; }))
                            {
                            analyzeResult = analyzeTask.Result;
                            }
                        return analyzeResult;
                        }
                    }
                }
            // Reached when a scan task was already running when this call began.
            string resultDescription = "An analyzing task is not completed.";
            LogUtil.Logger.Error(resultDescription);
            analyzeResult = new AnalyzeResult()
                {
                ResultCode = AnalyzeResultCode.OtherError.ToString(),
                ResultDescription = resultDescription,
                };
            return analyzeResult;
            }

        /// <summary>
        /// Without a scan task on this instance, the result comes from the sdk's stored result plus
        /// persisted settings. Otherwise the call blocks on the scan task and returns its result.
        /// </summary>
        public AnalyzeResult GetAnalyzeResult(Action<AnalyzeProgress> progressCallback = null)
            {
            try
                {
                AnalyzeResult analyzeResult = null;
                //maybe scanning, maybe completed, if yes return from ca sdk, no return from cache
                if (this.analyzeTask == null)
                    {
                    // This branch also restores both scope caches from settings, so a later
                    // MoveFiles passes the last scan's scope.
                    AnalyzeResult analyzeResultCache = sdkAgent.GetScanResDiskAnalyzer();
                    var lastScanTime = TimestampManager.LoadTime("DSAZLastScanTime");
                    var resetFlag = AddinSettingWrapper.Read("DSAZLastScanResultIsReset");
                    analyzeFolderTypeCache = AddinSettingWrapper.Read("DSAZLastScanLocationType");
                    analyzeFoldersCache = AddinSettingWrapper.Read("DSAZLastScanLocation");

                    // The stored result is marked Expired when the saved scan time fails
                    // IsWithinOneHour, or when the reset flag left by an unfinished scan is still
                    // "true".
                    if (!TimestampManager.IsWithinOneHour(lastScanTime) || resetFlag == "true")
                        {
                        string resultDescription = $"The last scan result is expired.";
                        LogUtil.Logger.Info(resultDescription);
                        analyzeResultCache.ResultCode = AnalyzeResultCode.Expired.ToString();
                        analyzeResultCache.ResultDescription = resultDescription;
                        }

                    //need to return latest scanned info
                    List<FolderInfo> folderInfos = (from f in (this.analyzeFoldersCache ?? string.Empty).Split('|')
                                                    where !string.IsNullOrEmpty(f)
                                                    select new FolderInfo()
                                                        {
                                                        Name = f,
                                                        Label = DiskPathManager.GetDiskLabel(f)
                                                        }).ToList();
                    analyzeResultCache.ScannedInfo = new ScannedInfo()
                        {
                        Folders = folderInfos,
                        FolderType = this.analyzeFolderTypeCache
                        };
                    return analyzeResultCache;
                    }
                else
                    {
                    // The callback stays subscribed only while this call waits on the task. A
                    // completed task returns at once with the same result object every time.
                    this.analyzeProgressEvent += progressCallback;

                    using(new DisposeAction(() => { this.analyzeProgressEvent -= progressCallback; }))
                        {
                        analyzeResult = analyzeTask.Result;
                        }
                    // Expiry is checked only for a Success result. Because the task's result
                    // object is changed in place, once it is marked Expired it stays Expired for
                    // later calls.
                    if(analyzeResult.ResultCode == AnalyzeResultCode.Success.ToString())
                        {
                        var lastScanTime = TimestampManager.LoadTime("DSAZLastScanTime");
                        var resetFlag = AddinSettingWrapper.Read("DSAZLastScanResultIsReset");
                        if(!TimestampManager.IsWithinOneHour(lastScanTime) || resetFlag == "true")
                            {
                            string resultDescription = $"The scan result is expired.";
                            LogUtil.Logger.Info(resultDescription);
                            analyzeResult.ResultCode = AnalyzeResultCode.Expired.ToString();
                            analyzeResult.ResultDescription = resultDescription;
                            }
                        }
                    return analyzeResult;
                    }
                
                }
            catch(Exception ex)
                {
                // For example, a null result from the sdk on the first branch ends here as
                // OtherError.
                LogUtil.Logger.Error(ex.Message);
                return new AnalyzeResult()
                    {
                    ResultCode = AnalyzeResultCode.OtherError.ToString(),
                    ResultDescription = ex.Message
                    };
                }
            }

        /// <summary>
        /// Sends sCode to the sdk. Result is true when the "status" field of the returned JSON
        /// equals "completed" in any letter case.
        /// </summary>
        public CloseSubMenuResult CloseSubMenu(string sCode)
            {
            try
                {
                var subMenuResultStr = sdkAgent.CloseSubMenu(sCode);
                LogUtil.Logger.Debug("result from sdk (CloseSubMenu): " + subMenuResultStr);
                // A missing "status" field makes ToString throw below, which the catch turns into
                // Result false.
                JObject statusJson = JObject.Parse(subMenuResultStr);
                return new CloseSubMenuResult()
                    {
                    Result = statusJson["status"].ToString().ToLower().Equals("completed"),
                    ResultDescription = $"CloseSubMenu response status is {statusJson["status"]}",
                    };
                }
            catch(Exception ex)
                {
                // The full exception text is logged here, not only its message.
                LogUtil.Logger.Error(ex.ToString());
                return new CloseSubMenuResult
                    {
                    Result = false,
                    ResultDescription = ex.Message
                    };
                }
            }

        /// <summary>
        /// Sends the stop request and blocks until the sdk answers. The Result strings produced
        /// here are "success", "exception" and "cancelling", and GetCancelResult adds
        /// "noCancelTask".
        /// </summary>
        public CancelAnalyzeResult CancelAnalyze()
            {
            CancelAnalyzeResult cancelAnalyzeResult = null;
            // A new stop request is sent only when no earlier one is still pending.
            if(cancelTask == null || cancelTask.IsCompleted)
                {
                cancelTask = Task.Run(() =>
                {
                    try
                        {
                        return new CancelAnalyzeResult()
                            {
                            Result = sdkAgent.StopAnalyzeDisk()
                            };
                        }
                    catch(Exception ex)
                        {
                        LogUtil.Logger.Error(ex.Message);
                        return new CancelAnalyzeResult()
                            {
                            Result = "exception",
                            ResultDescription = ex.Message
                            };
                        }
                    });
                cancelAnalyzeResult = cancelTask.Result;
                // After a successful stop, waits up to 3 seconds for the scan task to finish, so
                // that a following LaunchAnalyze or GetAnalyzeResult finds it complete.
                if (cancelAnalyzeResult.Result == "success" && analyzeTask != null && !analyzeTask.IsCompleted)
                    {
                    analyzeTask.Wait(TASK_TIMEOUT);
                    }
                }
            else
                {
                // An earlier stop request is still pending, so this call reports "cancelling"
                // without waiting for it.
                string resultDescription = "The cancel task is not completed.";
                cancelAnalyzeResult = new CancelAnalyzeResult()
                    {
                    Result = "cancelling",
                    ResultDescription = resultDescription
                    };
                LogUtil.Logger.Error(resultDescription);
                }
            return cancelAnalyzeResult;
            }

        /// <summary>
        /// Returns the outcome of the most recent stop request, and blocks if that request is still
        /// running.
        /// </summary>
        public CancelAnalyzeResult GetCancelResult()
            {
            CancelAnalyzeResult cancelAnalyzeResult = null;
            if (cancelTask == null)
                {
                string resultDescription = "The cancel api is never called";
                cancelAnalyzeResult = new CancelAnalyzeResult()
                    {
                    Result = "noCancelTask",
                    ResultDescription = resultDescription
                    };
                LogUtil.Logger.Error(resultDescription);
                }
            else
                {
                // A completed cancel task keeps its result, so repeated calls return the same
                // object.
                cancelAnalyzeResult = cancelTask.Result;
                }
            return cancelAnalyzeResult;
            }

        /// <summary>
        /// Fetches the sub-categories of one category, drops zero sizes and sorts by size, largest
        /// first. For example, sizes 3, 0 and 10 give [10, 3]. An empty list still counts as
        /// success.
        /// </summary>
        public GetFileTypeInfosResult GetFileTypeInfos(GetFileTypeInfosRequest request)
            {
            try
                {
                var fileTypeInfoStr = sdkAgent.GetSubCategoryList(request.Category);
                LogUtil.Logger.Debug("result from sdk (GetSubCategoryList): " + fileTypeInfoStr);
                List<FileTypeInfo> fileTypeInfos = (from p in JArray.Parse(fileTypeInfoStr)
                                                    select new FileTypeInfo
                                                        {
                                                        FileType = p["category"].ToString(),
                                                        Size = p["size"].Value<double>()
                                                        }).Where(p => p.Size > 0).OrderByDescending(p => p.Size).ToList();
                return new GetFileTypeInfosResult()
                    {
                    Result = true,
                    FileTypeInfos = fileTypeInfos
                    };
                }
            catch(Exception ex)
                {
                LogUtil.Logger.Error(ex.Message);
                return new GetFileTypeInfosResult()
                    {
                    Result = false,
                    ResultDescription = ex.Message
                    };
                }
            }

        /// <summary>
        /// Serves one page of the files of a given type. The list is fetched from the sdk only when
        /// the type differs from the cached one, so later pages of the same type come from memory.
        /// </summary>
        public GetFilesResult GetFiles(GetFilesRequest request)
            {
            try
                {
                // Compared with the cached key, which is null after a new scan, a move or at
                // startup.
                if(cacheFiles.Key != request.FileType)
                    {
                    var filesStr = sdkAgent.GetFileList(request.FileType);
                    LogUtil.Logger.Debug("result from sdk (GetFileList): " + filesStr);
                    List<FileItem> files = (from p in JArray.Parse(filesStr)
                                            select new FileItem()
                                                {
                                                FileName = p["filename"].ToString(),
                                                FilePath = p["filepath"].ToString(),
                                                FileType = p["filetype"].ToString(),
                                                Size = p["filesize"].Value<double>(),
                                                }).Select(p =>
                                                        {
                                                        // For the type "File" the name is already complete;
                                                        // any other type is used as the extension. For
                                                        // example, path "C:\a", name "b" and type "txt" give
                                                        // "C:\a\b.txt".
                                                        if("File".Equals(p.FileType))
                                                            {
                                                            p.FullName = Path.Combine(p.FilePath, p.FileName ?? "");
                                                            }
                                                        else
                                                            {
                                                            p.FullName = Path.Combine(p.FilePath, p.FileName + "." + p.FileType);
                                                            }
                                                        return p;
                                                        }).ToList();
                    // An empty list is taken as an sdk failure. It is not cached, so the next
                    // request with this type asks the sdk again.
                    if(files.Count == 0)
                        {
                        LogUtil.Logger.Debug("result from sdk is null, there are some exceptions in sdk");
                        return new GetFilesResult()
                            {
                            Result = false,
                            ResultDescription = "Exception in sdk"
                            };
                        }

                    cacheFiles = new KeyValuePair<string, List<FileItem>>(request.FileType, files);
                    }
                // A page size of zero or less becomes 1.
                int pageSize = request.PageSize > 0 ? request.PageSize : 1;
                int totalCount = cacheFiles.Value.Count;
                // For example, 45 files with page size 20 give 3 pages.
                int totalPages = (int)Ceiling(totalCount * 1.0 / pageSize);
                // The page number is clamped to the range 1 to totalPages; with 3 pages, page 7
                // becomes 3 and page 0 becomes 1.
                int pageNumber = request.PageNumber > totalPages ? totalPages : request.PageNumber;
                pageNumber = pageNumber < 1 ? 1 : pageNumber;
                List<FileItem> pageFiles = new List<FileItem>();
                // With no files there are zero pages. The page list stays empty and PageNumber is
                // reported as 1.
                if(totalPages > 0)
                    {
                    int start = (pageNumber - 1) * pageSize;
                    // The last page takes the remainder; for example, page 3 of 45 files starts at
                    // 40 and holds 5 files.
                    int count = (pageNumber == totalPages) ? totalCount - start : pageSize;
                    pageFiles = cacheFiles.Value?.GetRange(start, count);
                    }
                return new GetFilesResult()
                    {
                    Result = true,
                    PageNumber = pageNumber,
                    PageSize = pageSize,
                    TotalCount = totalCount,
                    TotalPages = totalPages,
                    FileItems = pageFiles
                    };
                }
            catch(Exception ex)
                {
                LogUtil.Logger.Error(ex.Message);
                return new GetFilesResult()
                    {
                    Result = false,
                    ResultDescription = ex.Message
                    };
                }
            }

        /// <summary>
        /// Asks the sdk to reset the DiskAnalyzer feature. Any exception is logged and reported as
        /// false.
        /// </summary>
        public bool Reset()
            {
            try
                {
                return sdkAgent.Reset(FeatureNames.DiskAnalyzer);

                }
            catch(Exception ex)
                {
                LogUtil.Logger.Error(ex.Message);
                return false;
                }
            }
        }
    }
