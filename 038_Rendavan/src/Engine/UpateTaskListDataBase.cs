using Common.telrevex_util;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.RegistryUtil;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using Rendavan.Beans;
using Rendavan.Egather;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.Gur;
using Rendavan.UpdateHistory;
using Rendavan.Util;
using Rendavan.WMI;
using Rendavan.WMI.Dock;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.XmlPackageProcessor;
using Update = Rendavan.Beans.Update;

namespace Rendavan.Engine
{
    public class UpateTaskListDataBase
    {
        /// <summary>
        /// Session file path, built once per object from the app data folder.
        /// InitUpdateTaskListDataBase reads it, SaveUpdteTaskListDatabase overwrites it, and
        /// DeleteUpdateTaskListIfIsIdle removes it when the session is idle.
        /// </summary>
        private string UpdateTaskListXmlPath = EnvironmentManager.GetAppDataFolder() + "session\\UpdateTaskList.xml";

        /// <summary>
        /// In-memory copy of the session file; null means no session is loaded, or one was dropped
        /// by InitUpdateTaskList. Getters return default values when it is null, and setters
        /// persist their change through SaveUpdteTaskListDatabase.
        /// </summary>
        private UpateTaskListInfo _UpdateTaskListInfo;

        /// <summary>
        /// Guards only the lazy creation in Instance; the other members read and write
        /// _UpdateTaskListInfo without taking it.
        /// </summary>
        public static readonly object isInstanceLock = new Object();

        /// <summary>
        /// Singleton created and loaded by Instance. BeginToDetectInstall also tests it for null,
        /// so detection runs only after Instance has been used at least once.
        /// </summary>
        private static UpateTaskListDataBase instance = null;

        /// <summary>
        /// Registry key under the 32-bit view of HKLM; SetInstallTimeInRegistry writes its
        /// InstallTime value and GetInstallTimeFromRegistry reads it.
        /// </summary>
        public const string strAddinRegistryKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\Evritra\\SystemUpdateAddin";

        private const string InstallTimeKey = "InstallTime";

        // check and notifit run needs
        private const string CompanionKeyPath = "HKEY_CURRENT_USER\\SOFTWARE\\Classes\\Local Settings\\Software\\Microsoft\\Windows\\CurrentVersion\\AppContainer\\Storage\\E046963F.EvritraCompanion_k1h2ywk1493x8";

        /// <summary>
        /// Set to true the first time BeginToDetectInstall does its work, so later calls in the
        /// same process skip detection; nothing in this class resets it.
        /// </summary>
        public static bool IsDetectInstallFlag = false;

        /// <summary>
        /// Leaves the session unloaded. Only Instance follows construction with
        /// InitUpdateTaskListDataBase, so an object made directly has a null _UpdateTaskListInfo
        /// until that call.
        /// </summary>
        public UpateTaskListDataBase()
        {
        }

        /// <summary>
        /// The updates of the plugin database by package id; the reboot-delayed checks look
        /// each pending update up here.
        /// </summary>
        public Dictionary<string, Update> PluginRebootDelayedUpdateList
        {
            get
            {
                // Fresh dictionaries are filled on every get, so each read queries the plugin
                // database again; the bundle map filled alongside is thrown away.
                Dictionary<string, Update> updates = new Dictionary<string, Update>();
                Dictionary<Update, string> bundles = new Dictionary<Update, string>();
                PluginDataBase.Instance.GetPluginDataBase(ref updates, ref bundles);
                return updates;
            }
        }

        public static UpateTaskListDataBase Instance
        {
            get
            {
                // The null check and the creation both happen inside the lock, so two first
                // callers cannot both build and load an object; the file is read only during the
                // first get.
                lock (isInstanceLock)
                {
                    if (instance == null)
                    {
                        LogUtil.Logger.Info("Start UpateTaskListDataBase Instance init");
                        instance = new UpateTaskListDataBase();
                        // If loading fails, InitUpdateTaskListDataBase only logs the exception,
                        // and the singleton is still kept with no session loaded.
                        instance.InitUpdateTaskListDataBase();
                        LogUtil.Logger.Info("End UpateTaskListDataBase Instance init");
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Get current app name
        /// 1. If UpdateTaskList.xml existing, following use UpdateTaskList.xml value
        /// 2. If UpdateTaskList.xml has no app name, then return the auto update app name
        /// </summary>
        public string CurrentAppName
        {
            get
            {
                string appName = GetUpdateTaskAppName();
                // IsNullOrEmpty treats an empty AppName like a missing one, so both take the
                // fallback.
                if (string.IsNullOrEmpty(appName))
                {
                    appName = EnvironmentUtilities.AutoUpdateCurrentAppName;
                }
                return appName;
            }
        }

        public void InitUpdateTaskListDataBase()
        {
            try
            {
                LogUtil.Logger.Info("InitUpdateTaskListDataBase from file: " + UpdateTaskListXmlPath);
                // A missing file is not an error: _UpdateTaskListInfo keeps its current value,
                // which is null for a new object, so no session is active.
                if (File.Exists(UpdateTaskListXmlPath))
                {
	                // The read-only open with FileShare.Read lets other readers open the file at
	                // the same time, while writers are blocked until the stream is closed.
	                using (var fs = File.Open(UpdateTaskListXmlPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
	                {
		                // DTDs are skipped and no resolver is set, so the file cannot pull in
		                // external entities. CheckCharacters false lets characters that are
		                // invalid in XML load instead of failing the read.
		                XmlReaderSettings settings = new XmlReaderSettings();
		                settings.DtdProcessing = DtdProcessing.Ignore;
		                settings.XmlResolver = null;
		                settings.CheckCharacters = false;
		                settings.IgnoreWhitespace = true;
		                using (XmlReader reader = XmlReader.Create(fs, settings))
		                {
			                // Serializer.Deserialize is given XML text, so the document loaded
			                // through the configured reader is turned back into a string first.
			                XDocument xDoc = XDocument.Load(reader);

			                _UpdateTaskListInfo = Serializer.Deserialize<UpateTaskListInfo>(xDoc.ToString());
		                }
	                }
                }
            }
            catch (Exception e)
            {
                // Any read or parse failure is only logged; the session stays unloaded and callers
                // see the default values.
                LogUtil.Logger.Info("InitUpdateTaskListDataBase exception!" + e.Message);
            }
        }

        // need not to return
        public void BeginToDetectInstall(detectInstallProgressDelegate detectInstallDelegate)
        {
            // Three gates: the system must have restarted, the singleton must exist, and detection
            // must not have run yet in this process. The flag is set before the work starts, so a
            // later call returns at once.
            if (SystemStateManager.IsSystemRestarted() && instance != null && !IsDetectInstallFlag)
            {
                IsDetectInstallFlag = true;
                // Runs on the static instance rather than on this object. Detection goes first so
                // that CheckAndNotify sees the statuses it has just settled before deciding on a
                // toast.
                instance.ChangeStatusByDetectInstall(detectInstallDelegate);
                instance.CheckAndNotify();
            }
        }

        /// <summary>
        /// convert internal status to string for response
        /// </summary>
        public static string GetStatusStringForResponse(string status)
        {
            // Unknown statuses, manuallyCancelled included, fall through every case and come back
            // as an empty string. Multi-word statuses gain hyphens, e.g. "pendingdownload" becomes
            // "pending-download", while single-word ones and IgnoredDueToACNotPlugged pass through
            // unchanged.
            string responseStatus = string.Empty;
            switch (status)
            {
                case "pendingdownload":
                    responseStatus = "pending-download";
                    break;
                case "downloading":
                    responseStatus = "downloading";
                    break;
                case "downloaded":
                    responseStatus = "downloaded";
                    break;
                case "downloadfailed":
                    responseStatus = "download-failed";
                    break;
                case "pendinginstall":
                    responseStatus = "pending-install";
                    break;
                case "installing":
                    responseStatus = "installing";
                    break;
                case "pendingdetectinstall":
                    responseStatus = "pending-detectinstall";
                    break;
                case "installed":
                    responseStatus = "installed";
                    break;
                case "installfailed":
                    responseStatus = "install-failed";
                    break;
                case "canceled":
                    responseStatus = "canceled";
                    break;
                case "IgnoredDueToACNotPlugged":
                    responseStatus = "IgnoredDueToACNotPlugged";
                    break;
            }

            return responseStatus;
        }

        public bool IsPendingStatusExcludePendingDetectInstall(string status)
        {
            // Same test as IsPendingStatus, except that pendingdetectinstall also counts as not
            // pending. Any other text, null or an unknown value included, counts as pending.
            if (status != UpdateTaskStatus.downloadfailed.ToString() &&
                status != UpdateTaskStatus.installed.ToString() &&
                status != UpdateTaskStatus.installfailed.ToString() &&
                status != UpdateTaskStatus.canceled.ToString() &&
                status != UpdateTaskStatus.manuallyCancelled.ToString() &&
                status != UpdateTaskStatus.IgnoredDueToACNotPlugged.ToString() &&
                status != UpdateTaskStatus.pendingdetectinstall.ToString())
            {
                return true;
            }

            return false;
        }

        public bool IsPendingStatus(string status)
        {
            // A status counts as pending unless it is one of six final statuses, so any other
            // text, null or an unknown value included, gives true. For example "downloading" and
            // "pendingdetectinstall" give true, while "installed" gives false.
            if (status != UpdateTaskStatus.downloadfailed.ToString() &&
                status != UpdateTaskStatus.installed.ToString() &&
                status != UpdateTaskStatus.installfailed.ToString() &&
                status != UpdateTaskStatus.canceled.ToString() &&
                status != UpdateTaskStatus.manuallyCancelled.ToString() &&
                status != UpdateTaskStatus.IgnoredDueToACNotPlugged.ToString())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the stage is not idle, at least one item is pendingdetectinstall,
        /// and no other pending item exists. For example [installed, pendingdetectinstall] gives
        /// true, [downloading, pendingdetectinstall] gives false, and [installed] gives false
        /// because nothing waits for detection. ChangeStatusByDetectInstall uses the result to
        /// decide whether its progress is reported.
        /// </summary>
        public bool IsOnlyExistPendingDetectInstallPendingStatus()
        {
            bool isOnlyExist = false;
            bool isExistPendingStatus = false;
            bool isExistPendingDetectInstall = false;
            if (_UpdateTaskListInfo != null
                && _UpdateTaskListInfo.UpdateStatusList != null)
            {
                // An idle session counts as finished, so it gives false even if its items would
                // otherwise match.
                if (UpdateTaskStage.idle.ToString() != _UpdateTaskListInfo.Stage)
                {
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (IsPendingStatus(usi.Status))
                        {
                            if (usi.Status == UpdateTaskStatus.pendingdetectinstall.ToString())
                            {
                                isExistPendingDetectInstall = true;
                            }
                            else
                            {
                                isExistPendingStatus = true;
                            }
                        }
                    }

                    if (!isExistPendingStatus && isExistPendingDetectInstall)
                    {
                        isOnlyExist = true;
                    }
                }
            }

            return isOnlyExist;
        }
        #region Detect install related
        /// <summary>
        /// Settles package outcomes after a restart. It sorts the session's items into a plugin
        /// list and a non-plugin list, runs detection for each package through one gur object, and
        /// records each result in the session, the update database and the history. Progress goes
        /// to detectInstallDelegate as 0, 8, 36, then up to 64 across the plugin loop, and 100 only
        /// if the session ends idle. An exception anywhere is logged and ends the pass.
        /// </summary>
        private void ChangeStatusByDetectInstall(detectInstallProgressDelegate detectInstallDelegate)
        {
            try
            {
                // Phase and sub-phase are set first, so the key-process log attributes everything
                // below to detection.
                KeyProcessLogger.Instance.SetCurrentUpdatePhase(UpdatePhase.DetectInstallUpdate);
                KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.VerifyingInstallation);
                if (_UpdateTaskListInfo != null
                    && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    // fill non-zero plugins into 
                    if (UpdateTaskStage.idle.ToString() != _UpdateTaskListInfo.Stage)
                    {
                        // Computed once, before any status changes below, so the reporting choice
                        // stays fixed for the whole pass even as items become installed.
                        bool isReportDetectInstallProgress = IsOnlyExistPendingDetectInstallPendingStatus();
                        LogUtil.Logger.Info("Start detect install! Is report detect install progress:" + isReportDetectInstallProgress.ToString());
                        // 0 - 8%
                        int percent = 0;
                        int count = 0;
                        UpdateHistoryManager uHistoryManager = new UpdateHistoryManager();
                        ArrayList pluginArrToDetectInst = new ArrayList();
                        ArrayList nonPluginArrToDetectInst = new ArrayList();
                        ArrayList pendingDetectInstallPackageList = new ArrayList();
                        // The first report is 0 percent, sent before the plugin database is read.
                        detectInstallDelegate(percent, isReportDetectInstallProgress);
                        Dictionary<string, Update> currentPluginDatabase = new Dictionary<string, Update>();
                        Dictionary<Update, string> currentPlugins = new Dictionary<Update, string>();
                        // The plugin database maps package IDs to Update objects; a session item
                        // whose ID is missing here cannot be detected.
                        PluginDataBase.Instance.GetPluginDataBase(ref currentPluginDatabase, ref currentPlugins);
                        // 1.Add non-zero plugins into arr to detect install
                        foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                        {
                            // Items already installed, install-failed or waiting for detection go
                            // to the plugin list. Canceled, download-failed, manuallyCancelled and
                            // IgnoredDueToACNotPlugged items match neither branch and are left
                            // alone.
                            if (UpdateTaskStatus.installed.ToString() == usi.Status
                                || UpdateTaskStatus.installfailed.ToString() == usi.Status
                                || UpdateTaskStatus.pendingdetectinstall.ToString() == usi.Status)
                            {
                                if (currentPluginDatabase.ContainsKey(usi.PackageID))
                                {
                                    try
                                    {
                                        // The install date comes from the update database's copy.
                                        // If that lookup throws, the plugin keeps its own
                                        // InstallDate and is still queued.
                                        Update localUpdate = DataBase.Instance.GetUpdate(currentPluginDatabase[usi.PackageID]);
                                        currentPluginDatabase[usi.PackageID].InstallDate = localUpdate.InstallDate;
                                    }
                                    catch (Exception ex)
                                    {
                                        LogUtil.Logger.Info("GetUpdate exception! " + ex.Message);
                                    }

                                    pluginArrToDetectInst.Add(currentPluginDatabase[usi.PackageID]);
                                    if (usi.Status == UpdateTaskStatus.pendingdetectinstall.ToString())
                                    {
                                        // Only these IDs are passed to DetectInstall with the
                                        // pending-detect flag set; items already installed or
                                        // failed are re-checked without it.
                                        pendingDetectInstallPackageList.Add(usi.PackageID);
                                    }
                                }
                                else
                                {
                                    LogUtil.Logger.Info(String.Format("Update {0} can't found! status: {1}", usi.PackageID, usi.Status));
                                }
                            }
                            else if (IsPendingStatusExcludePendingDetectInstall(usi.Status))
                            {
                                // Items in a pending status other than pendingdetectinstall, such
                                // as pendingdownload or installing, go to the second loop, which
                                // calls DetectInstall without the pending-detect flag.
                                if (currentPluginDatabase.ContainsKey(usi.PackageID))
                                {
                                    try
                                    {
                                        Update localUpdate = DataBase.Instance.GetUpdate(currentPluginDatabase[usi.PackageID]);
                                        currentPluginDatabase[usi.PackageID].InstallDate = localUpdate.InstallDate;
                                    }
                                    catch (Exception ex)
                                    {
                                        LogUtil.Logger.Info("GetUpdate exception! " + ex.Message);
                                    }
                                    nonPluginArrToDetectInst.Add(currentPluginDatabase[usi.PackageID]);
                                }
                                else
                                {
                                    // The installfailed call below can make the last pending item
                                    // final, so it may turn the stage idle and run
                                    // OnSessionFinished before this loop ends.
                                    LogUtil.Logger.Info(String.Format("Update {0} can't found! status: {1}", usi.PackageID, usi.Status));
                                    // 08-15 optimization, if update not in DB, just set status to installfailed to call IHV agent to clean up pending marker
                                    ChangeUpdateTaskStatus(usi.PackageID, UpdateTaskStatus.installfailed);
                                }
                            }

                        }
                        // Progress reaches 8 percent once the lists are built, whether or not any
                        // item was queued.
                        detectInstallDelegate(percent += 8, isReportDetectInstallProgress);

                        // One gur object is reused for every package; SetXmlDescriptor and
                        // EGatherParser are set again before each DetectInstall call.
                        GUR2 gur = new GUR2();
                        // With both lists empty, no detection runs, and progress stays at 8 unless
                        // the stage is already idle.
                        if (pluginArrToDetectInst.Count > 0 || nonPluginArrToDetectInst.Count > 0)
                        {
                            // get EGather parser, used for UPG virtual registry detection
                            EgatherParser egatherParser = Rendavan.Egather.EgatherManager.Egather;
                            // Reported right after the parser is fetched: 8 + 28 gives 36 before
                            // the first plugin is checked.
                            detectInstallDelegate(percent += 28, isReportDetectInstallProgress);

                            // 2.Firstly detect plugin(include dock) whether is installed
                            foreach (Update update in pluginArrToDetectInst)
                            {
                                // save current dir and change current dir
                                string previousDirectory = System.Environment.CurrentDirectory;
                                // If the download folder is gone, the current directory is left
                                // alone and the && below skips DetectInstall, so the package takes
                                // the failure path.
                                bool isPackageExist = Directory.Exists(update.LocalPath);
                                if (isPackageExist)
                                {
                                    // Detection runs with the package folder as the working
                                    // directory; the old directory is restored after each package.
                                    System.Environment.CurrentDirectory = update.LocalPath;
                                }
                                // the property set below is prerequisite for DetectInstall            
                                gur.SetXmlDescriptor(update);
                                gur.EGatherParser = egatherParser;
                                string hardwareId = string.Empty;
                                KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Package.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);
                                // call DetectInstall for plugin packages before reboot 
                                // because their detect value is used for notification and dock refreshing page after reboot
                                bool isPendingDetectInstall = pendingDetectInstallPackageList.Contains(update.Package.Id);
                                if (isPackageExist && gur.DetectInstall(ref hardwareId, isPendingDetectInstall))
                                {
                                    // update "hardwareid" node
                                    if (update.Package?.PackageType?.Type == PackageType.DRIVER)
                                    {
                                        update.HardwareId = hardwareId;
                                        DataBase.Instance.ChangeHardwareId(update);
                                    }
                                    LogUtil.Logger.Info(String.Format("Update {0} detect install result is success:", update.Id));

                                    // The task-list status changes first, which saves the file and
                                    // may make the session idle; the history and database status
                                    // follow.
                                    ChangeUpdateTaskStatus(update.Package.Id, UpdateTaskStatus.installed);
                                    // record history install status to UDS
                                    uHistoryManager.SaveUpdateHistory(update, "InstallSuccess");
                                    // record install result to registry
                                    DataBase.Instance.ChangeStatus(update, UpdateStatus.INSTALL_SUCCESSFUL);
                                    // delete download folder
                                    ArrayList fileToDelete = new ArrayList();
                                    // FillArrayList builds the list of files to keep, and
                                    // CleanFolder deletes everything else in the package folder.
                                    // Only plugins detected as installed lose their downloads
                                    // here.
                                    FillArrayList(fileToDelete, update);
                                    CleanFolder(update.LocalPath, fileToDelete);
                                }
                                else
                                {
                                    LogUtil.Logger.Info(String.Format("Update {0} detect install result is failure:", update.Id));

                                    // On failure, the download folder is kept as it is.
                                    ChangeUpdateTaskStatus(update.Package.Id, UpdateTaskStatus.installfailed);
                                    // record history install status to UDS
                                    uHistoryManager.SaveUpdateHistory(update, "InstallFailed");
                                    // record install result to registry
                                    DataBase.Instance.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
                                }

                                // 3.After doing detection and record stuff, then restore CurrentDirectory
                                // if not restore, following reg write and history saving process will fail because of scheduled task non-system privilege
                                System.Environment.CurrentDirectory = previousDirectory;

                                // update percentage for detect plugin installation: (8.....36-8=28)
                                count++;
                                // Each plugin adds its share of 28, so progress rises step by step
                                // and the loop adds 28 in total. For example, with 4 plugins the
                                // steps are 7, 7, 7, 7.
                                detectInstallDelegate(percent += count * 28 / pluginArrToDetectInst.Count - (count - 1) * 28 / pluginArrToDetectInst.Count, isReportDetectInstallProgress);

                            }
                            // record install result to registry
                            foreach (Update update in nonPluginArrToDetectInst)
                            {
                                // save current dir and change current dir
                                string previousDirectory = System.Environment.CurrentDirectory;
                                // Non-plugin items get the same working-directory handling, but
                                // DetectInstall is called without the pending-detect flag and the
                                // download folder is not cleaned on success.
                                bool isPackageExist = Directory.Exists(update.LocalPath);
                                if (isPackageExist)
                                {
                                    System.Environment.CurrentDirectory = update.LocalPath;
                                }
                                // the property set below is prerequisite for DetectInstall            
                                gur.SetXmlDescriptor(update);
                                gur.EGatherParser = egatherParser;
                                string hardwareId = string.Empty;
                                KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Package.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);
                                if (isPackageExist && gur.DetectInstall(ref hardwareId))//DetectInstall method may have some side effect, such as changing hardware setting
                                {
                                    // update "hardwareid" node
                                    if (update.Package?.PackageType?.Type == PackageType.DRIVER)
                                    {
                                        update.HardwareId = hardwareId;
                                        DataBase.Instance.ChangeHardwareId(update);
                                    }
                                    LogUtil.Logger.Info(String.Format("Update {0} detect install result is success:", update.Id));
                                    // 09-03 for non-plugin update, we should change its install date
                                    if (update.InstallDate == 0)
                                    {
                                        // The current local time in ticks becomes the install date
                                        // only when none was recorded (0 here); a date already
                                        // copied from the database is kept.
                                        update.InstallDate = DateTime.Now.Ticks;
                                        DataBase.Instance.ChangeInstallDate(update);
                                    }

                                    ChangeUpdateTaskStatus(update.Package.Id, UpdateTaskStatus.installed);
                                    // record history install status to UDS
                                    uHistoryManager.SaveUpdateHistory(update, "InstallSuccess");
                                    // record install result to registry
                                    DataBase.Instance.ChangeStatus(update, UpdateStatus.INSTALL_SUCCESSFUL);
                                }
                                else
                                {
                                    // record install result to registry
                                    DataBase.Instance.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
                                    // On failure only the database status changes. The task-list
                                    // status is left as it was, so the item still counts as
                                    // pending, and no history entry is written here.
                                    LogUtil.Logger.Info(String.Format("Update {0} detect install result is failure, package exists: {1}", update.Id, isPackageExist));
                                }

                                // restore env after detect install
                                System.Environment.CurrentDirectory = previousDirectory;
                            }

                        }

                        // report completion when the task list is idle after DetectInstall
                        if (UpdateTaskStage.idle.ToString() == _UpdateTaskListInfo.Stage)
                        {
                            // 100 comes only when the status changes above left no pending item,
                            // which sets the stage to idle inside ChangeUpdateTaskStatus;
                            // otherwise the last report stays at 8, 36 or 64.
                            detectInstallDelegate(100, isReportDetectInstallProgress);
                        }

                        // export to WMI Repository after detect install
                        if (EnvironmentUtilities.IsVantageLEInstalled())
                        {
                            // The export runs after the statuses above are saved, whether or not
                            // any package was checked.
                            uHistoryManager.ExportUpdateHistoryToWmi();
                        }

                        LogUtil.Logger.Info("End detect install!");
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception, including one thrown by a delegate call, stops the remaining
                // packages and is only logged; statuses already changed stay saved.
                LogUtil.Logger.Info("ChangeStatusByDetectInstall exception!" + x.Message);
            }
        }

        // add files to ArrayList for deleting
        private void FillArrayList(ArrayList list, Update upd)
        {
            foreach (FileToDownloadBean fb in upd.GetExternalFiles())
            {
                if (!list.Contains(fb.LocalPath)) list.Add(fb.LocalPath.Replace("\\\\", "\\"));
            }
            // ToUpper makes "yes", "Yes" and "YES" all keep installer files; any other value
            // leaves them off the list, so CleanFolder deletes them.
            if (EnvironmentManager.Instance.KeepInstallerFile.ToUpper() == "YES")
            {
                foreach (FileToDownloadBean fb in upd.GetInstallerFiles())
                {
                    if (!list.Contains(fb.LocalPath)) list.Add(fb.LocalPath.Replace("\\\\", "\\"));
                }
            }
            foreach (FileToDownloadBean fb in upd.GetLicenseFiles())
            {
                if (!list.Contains(fb.LocalPath)) list.Add(fb.LocalPath.Replace("\\\\", "\\"));
            }
            foreach (FileToDownloadBean fb in upd.GetReadmeFiles())
            {
                if (!list.Contains(fb.LocalPath)) list.Add(fb.LocalPath.Replace("\\\\", "\\"));
            }
            foreach (FileToDownloadBean fb in upd.GetXmlDescriptorFile())
            {
                if (!list.Contains(fb.LocalPath)) list.Add(fb.LocalPath.Replace("\\\\", "\\"));
            }
        }

        // clean folder, but all remain files are 3dp registry files.
        private void CleanFolder(string dir, ArrayList arrList)
        {
            //add 04-15-16 to delete folder after detect install
            string tempDir = dir.Replace("\\\\", "\\");
            // A trailing backslash is trimmed so that the last path segment can be taken; for
            // example C:\data\session\Repository\pkg1\ gives tempFolder pkg1.
            if (tempDir.EndsWith("\\"))
            {
                tempDir = tempDir.Substring(0, tempDir.Length - 1);
            }
            // The guard below needs "session\Repository\" followed by that last segment inside
            // dir; any other folder returns without deleting anything.
            string tempFolder = tempDir.Substring(tempDir.LastIndexOf("\\") + 1);
            //make sure delete path is session/Repository, UDS path can't be deleted on metro for security
            if (!dir.Contains("session\\Repository\\" + tempFolder))
                return;
            // Subfolders go first and are removed whole, with no keep list; only top-level files
            // are checked against arrList.
            string[] subDirs = Directory.GetDirectories(dir);
            if (subDirs != null)
            {
                foreach (string subDir in subDirs)
                {
                    try
                    {
                        DiskUtilities.DeleteDirectory(subDir);
                    }
                    catch { };

                }
            }

            string[] allFiles = Directory.GetFiles(dir);
            if (allFiles != null)
            {
                foreach (String file in allFiles)
                {
                    // arrList.Contains is an exact, case-sensitive string match against the full
                    // paths that Directory.GetFiles returns.
                    if (!arrList.Contains(file))
                    {
                        try
                        {
                            File.Delete(file);
                        }
                        catch { };
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Shows at most one toast per session. Only when the stage is idle and CheckNotifyFlag is
        /// "false" is the flag set to "true" and saved before the statuses are scanned, so later
        /// calls from ChangeUpdateTaskStatus or BeginToDetectInstall do nothing. The toast also
        /// needs at least one installed item, the CompanionKeyPath registry key, and CurrentAppName
        /// equal to one fixed app name.
        /// </summary>
        public void CheckAndNotify()
        {
            try
            {
                bool needToPopupToast = false;
                if (_UpdateTaskListInfo != null
                        && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    if (UpdateTaskStage.idle.ToString() == _UpdateTaskListInfo.Stage)
                    {
                        LogUtil.Logger.Info("start to CheckAndNotify! CheckNotifyFlag is " + _UpdateTaskListInfo.CheckNotifyFlag);
                        // The flag is stored as text, so only the exact lower-case "false" opens
                        // this branch.
                        if ("false" == _UpdateTaskListInfo.CheckNotifyFlag)
                        {
                            _UpdateTaskListInfo.CheckNotifyFlag = "true";
                            // Saving before the toast means a later process that loads the file
                            // also sees the flag set.
                            SaveUpdteTaskListDatabase();
                            foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                            {
                                if (UpdateTaskStatus.installed.ToString() == usi.Status)
                                {
                                    needToPopupToast = true;
                                    break;
                                }
                            }
                        }
                    }

                }

                if (needToPopupToast)
                {
                    LogUtil.Logger.Info("start to toast after updates installed!");

                    // CurrentAppName falls back to the auto-update app name when the session has
                    // none.
                    if (SystemContextRegistrySystemManager.IsKeyPathExsit(CompanionKeyPath)
                            && CurrentAppName.Equals("Evritra Vantage"))
                    {
                        NotificationManager.PopupToastMessageAfterInstall();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("CheckAndNotify exception!" + e.Message);
            }
        }

        /// <summary>
        /// Writes the whole session over the file: it is serialized to text, parsed into an
        /// XDocument and saved. Nothing is written when no session is loaded, so a dropped session
        /// leaves any old file untouched. Errors are only logged, and the in-memory state is kept
        /// either way.
        /// </summary>
        public void SaveUpdteTaskListDatabase()
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    string xmlString = Serializer.Serialize<UpateTaskListInfo>(_UpdateTaskListInfo);
                    XDocument xDoc = XDocument.Parse(xmlString);

                    xDoc.Save(UpdateTaskListXmlPath);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SaveUpdteTaskListDatabase exception!" + e.Message);
            }
        }

        /// <summary>
        /// Stores the install outcome on the item with packageID, for SendInstallMetrics to send
        /// later from OnSessionFinished. The defaults are return code "0", installer not executed
        /// and an empty description. The file is saved even when no item matches.
        /// </summary>
        public void CacheMetricData(string packageID, string installTime, string returnCode = "0", string installerExecuted = "false", string installResultDescription = "")
        {
            try
            {
                if (_UpdateTaskListInfo != null
                    && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        // Matching is an exact, case-sensitive comparison that stops at the first
                        // hit, so with duplicate IDs only the first item is updated.
                        if (usi.PackageID.Equals(packageID))
                        {
                            usi.InstallTime = installTime;
                            usi.ReturnCode = returnCode;
                            usi.InstallResultDescription = installResultDescription;
                            usi.InstallerExecuted = installerExecuted;
                            break;
                        }
                    }

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ChangeUpdateTaskStatus exception!" + e.Message);
            }
        }
        /// <summary>
        /// Marks the package's metric as sent by setting MetricsRecorded to "true" and saving.
        /// OnSessionFinished skips SendInstallMetrics for items marked this way, so a session
        /// finished twice does not send twice.
        /// </summary>
        public void FinishRecordingMetric(string packageID)
        {
            try
            {
                if (_UpdateTaskListInfo != null
                    && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (usi.PackageID.Equals(packageID))
                        {
                            usi.MetricsRecorded = "true";
                            break;
                        }
                    }

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ChangeUpdateTaskStatus exception!" + e.Message);
            }
        }

        /// <summary>
        /// Writes history for an idle session whose history has not been written yet.
        /// HistoryUpdated, which OnSessionFinished sets after a complete pass, keeps this from
        /// running twice.
        /// </summary>
        public void WriteHistoryAfterRestart()
        {
            if (_UpdateTaskListInfo.Stage == UpdateTaskStage.idle.ToString() && _UpdateTaskListInfo.UpdateStatusList != null && !_UpdateTaskListInfo.HistoryUpdated)
            {
                // At least one update was not set to idle.
                OnSessionFinished();
            }
        }

        /// <summary>
        /// Moves one package to Status and then checks whether the session is done. For a final
        /// status it first makes sure the database copy of a plugin has an install date. The change
        /// obeys IsCanChangeStatus; if no item is pending afterwards, the stage becomes idle and
        /// OnSessionFinished writes history. The file is then saved and, unless IsRebootUpdate is
        /// true, CheckAndNotify may show a toast.
        /// </summary>
        public void ChangeUpdateTaskStatus(string PackageId, UpdateTaskStatus Status, bool IsRebootUpdate = false)
        {
            try
            {
                LogUtil.Logger.Info("ChangeUpdateTaskStatus packageid:" + PackageId + ", update status:" + Status.ToString());
                // Pending target statuses skip the plugin lookup; for final ones the plugin
                // database is read fresh on each call.
                if (!IsPendingStatus(Status.ToString()))
                {
                    Dictionary<string, Update> currentPluginDatabase = new Dictionary<string, Update>();
                    Dictionary<Update, string> currentPlugins = new Dictionary<Update, string>();
                    PluginDataBase.Instance.GetPluginDataBase(ref currentPluginDatabase, ref currentPlugins);

                    Update plugin = null;
                    if (currentPluginDatabase.ContainsKey(PackageId))
                    {
                        plugin = currentPluginDatabase[PackageId];
                        if (plugin != null)
                        {
                            // some updates like safeguard wmi don't have installDate value in update database
                            // records will be added into DB for detect install, if fail to get an install date, will do some
                            // tricks like actively set installDate to guarantee update history will not be lost
                            Update localUpdate = DataBase.Instance.GetUpdate(plugin);
                            // An InstallDate of 0 or less counts as unset and becomes the current
                            // time in ticks. It is written twice, the second time with the extra
                            // true argument. A null database copy is left alone.
                            if (localUpdate != null && localUpdate.InstallDate <= 0)
                            {
                                LogUtil.Logger.Info("ChangeUpdateTaskStatus installdate is not valid, packageid:" + PackageId + ", update status:" + Status.ToString());
                                localUpdate.InstallDate = DateTime.Now.Ticks;
                                DataBase.Instance.ChangeInstallDate(localUpdate);
                                DataBase.Instance.ChangeInstallDate(localUpdate, true);
                            }
                        }
                    }
                }

                if (_UpdateTaskListInfo != null
                   && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        // Only the first item with that exact ID is considered, and the loop stops
                        // there whether or not the change was allowed.
                        if (usi.PackageID.Equals(PackageId))
                        {
                            // A refused change leaves the status as it was, but the pending scan,
                            // save and notify steps below still run.
                            if (!IsCanChangeStatus(usi.Status,Status.ToString()))
                            {
                                break;
                            }
                            usi.Status = Status.ToString();
                            break;
                        }
                    }

                    // IsNoPending becomes false at the first pending item; an empty array leaves
                    // it true, so an empty session turns idle at once.
                    bool IsNoPending = true;
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (IsPendingStatus(usi.Status))
                        {
                            IsNoPending = false;
                            break;
                        }
                    }

                    if (IsNoPending)
                    {
                        // The stage is set to idle before OnSessionFinished, so the saves made
                        // inside it already record the idle stage.
                        _UpdateTaskListInfo.Stage = UpdateTaskStage.idle.ToString();
                        OnSessionFinished();
                    }

                    // Saved again after OnSessionFinished, so the new item status reaches the disk
                    // even when the session is not finished.
                    SaveUpdteTaskListDatabase();
                    // Callers pass IsRebootUpdate true to skip the toast check for this change.
                    if (!IsRebootUpdate)
                    {
                        CheckAndNotify();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("ChangeUpdateTaskStatus exception!" + e.Message);
            }
        }

        /// <summary>
        /// Allows any change away from a pending status and any change between two final statuses,
        /// but refuses a change from a final status back to a pending one. For example installed to
        /// installfailed is allowed, installed to downloading is refused, and pendingdownload to
        /// downloading is allowed.
        /// </summary>
        public bool IsCanChangeStatus(string preStatus, string curStatus)
        {
            if (IsPendingStatus(preStatus))
            {
                // if preStatus is pending
                // do change status
                return true;
            }
            else if (!IsPendingStatus(preStatus) 
                     && !IsPendingStatus(curStatus))
            {
                // no current status is pending
                // do change status
                return true;
            }

            // if current status is pending
            // but pre status is not grammatically, can't do change status
            return false;
        }

        /// <summary>
        /// Starts a scheduler session in the checking stage, unless a non-idle session is still
        /// loaded, in which case nothing changes. The idle check runs first, so a finished session
        /// and its file are dropped before the new one is made.
        /// </summary>
        public void CreatUpateTaskListBeforeSchedulerSearch(bool isFirstTimeScheduler)
        {
            try
            {
                DeleteUpdateTaskListIfIsIdle();

                if (_UpdateTaskListInfo == null)
                {
                    _UpdateTaskListInfo = new UpateTaskListInfo();
                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                    // Stored as the lower-case text "true" or "false", since IsFirstTimeScheduler
                    // compares it with "true".
                    _UpdateTaskListInfo.IsFirstTimeScheduler = isFirstTimeScheduler.ToString().ToLower();
                    _UpdateTaskListInfo.LaunchMode = MetricEventFactory.LaunchMode;
                    _UpdateTaskListInfo.CheckNotifyFlag = "false";
                    _UpdateTaskListInfo.Stage = UpdateTaskStage.checking.ToString();
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("CreatUpateTaskListBeforeSchedulerSearch exception!" + e.Message);
            }
        }

        /// <summary>
        /// Same flow as the scheduler start, for the cmd auto-update path: the stage is
        /// cmdchecking, appName is kept for CurrentAppName, and IsLaunchVantage is false. A
        /// non-idle session still loaded is kept unchanged.
        /// </summary>
        public void CreatUpateTaskListBeforeCmdAutoUpdate(string appName)
        {
            try
            {
                DeleteUpdateTaskListIfIsIdle();

                if (_UpdateTaskListInfo == null)
                {
                    _UpdateTaskListInfo = new UpateTaskListInfo();
                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                    _UpdateTaskListInfo.LaunchMode = MetricEventFactory.LaunchMode;
                    _UpdateTaskListInfo.CheckNotifyFlag = "false";
                    _UpdateTaskListInfo.AppName = appName;
                    _UpdateTaskListInfo.IsLaunchVantage = false;
                    _UpdateTaskListInfo.Stage = UpdateTaskStage.cmdchecking.ToString();
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("CreatUpateTaskListBeforeCmdAutoUpdate exception!" + e.Message);
            }
        }
        /// <summary>
        /// Builds one install event for a finished package, sends it through
        /// NewMetricCollection.InstallUpdate, and then marks the item as recorded. The result text
        /// comes from status, and statuses not handled below send an empty result. Any exception is
        /// logged and skips FinishRecordingMetric, so the item stays unmarked.
        /// </summary>
        private void SendInstallMetrics(Update update, string installTime, string status,
				     string returnCode, string installerExecuted,
				     string installResultDescription, string installDate)
        {
            try
            {
                MetricEventFactory.InstallUpdateEventTaskParams updateTaskParams = new MetricEventFactory.InstallUpdateEventTaskParams();
                updateTaskParams.RepoType = MetricEventFactory.RepositoryType;
                updateTaskParams.IsLoggedIn = EnvironmentManager.IsLIDLoggedIn;
                updateTaskParams.UpdateId = update.Package.Id;
                updateTaskParams.UpdateName = update.Title;
                updateTaskParams.UpdateSeverity = update.Package.Severity.Type.ToString();
                string tempOldVersion = update.GetDetectVersion();
                // An empty detected version is sent as "0".
                updateTaskParams.OldVersion = string.Empty == tempOldVersion ? "0" : tempOldVersion;
                updateTaskParams.NewVersion = update.Package.Version;
                // PrivLevel is left unset when no administrator check function is available.
                if (Rendavan.Util.DllImportWrapper.IsCurrentLoggedUserAdministratorFunc != null)
                {
                    updateTaskParams.PrivLevel = Rendavan.Util.DllImportWrapper.IsCurrentLoggedUserAdministratorFunc() ? MetricEventFactory.Constants.PrivLevel.admin.ToString() : MetricEventFactory.Constants.PrivLevel.user.ToString();
                }
                updateTaskParams.InstallerExecuted = installerExecuted;
                updateTaskParams.VantageVersion = EnvironmentManager.CurrentUapVersion;
                updateTaskParams.IsPreloadedSystem = EnvironmentManager.IsPreloadSystem;
                updateTaskParams.InstallDate = installDate;
                string tempInstallResult = string.Empty;
                string tempInstallResultDescription = string.Empty;
                if (status == UpdateTaskStatus.canceled.ToString())
                {
                    tempInstallResult = MetricEventFactory.Constants.TaskResult.Canceled.ToString();
                }
                else if (status == UpdateTaskStatus.installed.ToString())
                {
                    tempInstallResult = MetricEventFactory.Constants.TaskResult.Success.ToString();
                }
                else if (status == UpdateTaskStatus.installfailed.ToString())
                {
                    int tempRC = 0;
                    // Convert.ToInt32 returns 0 for a null returnCode and throws for non-numeric
                    // text, which the catch below logs. For returnCode "5" the result is
                    // Failure-rc=5, or Canceled-rcCancel=5 when MatchCancelCondition returns true
                    // for code 5 and this update.
                    tempRC = Convert.ToInt32(returnCode);
                    tempInstallResult = MetricEventFactory.Constants.TaskResult.Failure.ToString() + "-rc=" + tempRC.ToString();
                    if (PackageInstallerProcess.MatchCancelCondition(tempRC, update))
                    {
                        tempInstallResult = MetricEventFactory.Constants.TaskResult.Canceled.ToString() + "-rcCancel=" + tempRC.ToString();
                    }
                    // The description is sent only for failed installs; other statuses send an
                    // empty one.
                    tempInstallResultDescription = installResultDescription;
                }
                else if (status == UpdateTaskStatus.IgnoredDueToACNotPlugged.ToString())
                {
                    tempInstallResult = MetricEventFactory.Constants.TaskResult.IgnoredDueToACNotPlugged.ToString();
                }

                // The session's own LaunchMode wins when it is set; otherwise the current
                // MetricEventFactory.LaunchMode is used.
                NewMetricCollection.InstallUpdate(!string.IsNullOrEmpty(this._UpdateTaskListInfo?.LaunchMode) ? this._UpdateTaskListInfo?.LaunchMode : MetricEventFactory.LaunchMode, updateTaskParams, installTime, tempInstallResult, tempInstallResultDescription);
                // Marking comes after the send, so a throw in InstallUpdate leaves the item
                // unmarked.
                FinishRecordingMetric(update.Package.Id);

                LogUtil.Logger.Info("SendInstallMetrics packaged = " + update.Package.Id + ", install status = " + status + ",installResult=" + tempInstallResult + " installTime = " + installTime +
                    "，installerExecuted = " + installerExecuted + ", installResultDescription = " + installResultDescription + "!");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SendInstallMetrics exception!" + e.Message);
            }
        }

        /// <summary>
        /// Mirrors a finished dock package into WMI. Failure statuses write Failed; installed
        /// writes Success, refreshes the firmware versions of the DockDevice and DockInfo records
        /// for the current dock ID, and then clears the helper. Any other package ID, an empty dock
        /// package ID or any other status does nothing. installDate is in ticks and is written as
        /// the current culture's DateTime text.
        /// </summary>
        private void UpdateWMIDockInfo(string packageID, string status, long installDate, string returnCode)
        {
            String dockPackageId = DockManagerWMIHelper.Instance.GetDockPackageID();
            LogUtil.Logger.Info("UpdateWMIDockInfo enter packageID" + packageID + ", dockPackageId=" + dockPackageId + "!");
            // Both tests are needed: equality alone would match an empty packageID whenever no
            // dock package ID is known.
            if (packageID == dockPackageId && !string.IsNullOrEmpty(dockPackageId))//only dock package will be included in 2WP. i.e. 4nh4nj36w/5nh4nj38w
            {
                try
                {
                    if (status == UpdateTaskStatus.downloadfailed.ToString()
                        || status == UpdateTaskStatus.installfailed.ToString()
                        || status == UpdateTaskStatus.canceled.ToString()
                        || status == UpdateTaskStatus.IgnoredDueToACNotPlugged.ToString())
                    {
                        // canceled and IgnoredDueToACNotPlugged are reported as Failed along with
                        // downloadfailed and installfailed; manuallyCancelled matches neither
                        // branch.
                        DockManagerWMIHelper.Instance.Update("Failed", returnCode, new DateTime(installDate).ToString());
                    }
                    else if (status == UpdateTaskStatus.installed.ToString())
                    {
                        DockManagerWMIHelper.Instance.Update("Success", returnCode, new DateTime(installDate).ToString());

                        String dockId = DockManagerWMIHelper.Instance.GetDockID();
                        if (!string.IsNullOrEmpty(dockId))
                        {
                            CrudWMIRepository<DockDevice> crudWMIRepositoryDevice = new CrudWMIRepository<DockDevice>();
                            var dockDevice = crudWMIRepositoryDevice.FindById(dockId);
                            LogUtil.Logger.Info("find dockid dockID " + dockDevice?.DockId + "!");
                            if (dockDevice != null && !string.IsNullOrEmpty(dockDevice.DockId))
                            {
                                // The helper's new version becomes the installed FWVersion, and
                                // AvailableFWVersion is emptied.
                                dockDevice.FWVersion = DockManagerWMIHelper.Instance.GetNewVersion();
                                dockDevice.AvailableFWVersion = string.Empty;
                                LogUtil.Logger.Info("dock device new version = " + dockDevice.FWVersion + "!");
                                crudWMIRepositoryDevice.Save(dockDevice);
                            }

                            LogUtil.Logger.Info("UpdateDockInfoWMIInfoByDockId, dockID = " + dockId + ", UpdateDate=" + new DateTime(installDate).ToString() + "!");
                            CrudWMIRepository<DockInfo> crudWMIRepository = new CrudWMIRepository<DockInfo>();
                            var dockInfo = crudWMIRepository.FindById(dockId);
                            // A record missing in WMI, or one with no DockId, is skipped rather
                            // than created.
                            if (dockInfo != null && !string.IsNullOrEmpty(dockInfo.DockId))
                            {
                                dockInfo.AvailableFWVersion = string.Empty;
                                dockInfo.FWVersion = DockManagerWMIHelper.Instance.GetNewVersion();

                                dockInfo.LastUpdateOn = new DateTime(installDate).ToString();
                                dockInfo.LatestFirmwareFlag = true;

                                crudWMIRepository.Save(dockInfo);
                            }
                        }
                        // Clear runs only after a success; failure statuses leave the helper's
                        // data in place.
                        DockManagerWMIHelper.Instance.Clear();
                    }
                }
                catch (Exception e)
                {
                    LogUtil.Logger.Info("UpdateWMIDockInfo exception!" + e.Message);
                }
            }
        }

        /// <summary>
        /// Closes a session. It resets the XML install time, calls NewMetricCollection.BITSStatus,
        /// and for each finished item found in the plugin database writes the update history, the
        /// WMI dock data and, once, the install metric. Items not in the plugin database are only
        /// logged. SetHistoryUpdated(true) runs only when the whole loop completes; an exception
        /// inside the loop is logged and leaves HistoryUpdated unchanged.
        /// </summary>
        private void OnSessionFinished()
        {
            LogUtil.Logger.Info("session finished, start to write histroy");
            // DateTime.MinValue clears the stored install time; this call also saves the file.
            SetInstallTimeInXml(DateTime.MinValue);

            NewMetricCollection.BITSStatus();

            // Reads through the static Instance, so the finished items come from the singleton's
            // session.
            List<UpdateStatusItem> updatelist = Instance.GetFinishedUpdateList();

            Dictionary<string, Update> currentPluginDatabase = new Dictionary<string, Update>();
            Dictionary<Update, string> currentPlugins = new Dictionary<Update, string>();
            PluginDataBase.Instance.GetPluginDataBase(ref currentPluginDatabase, ref currentPlugins);

            UpdateHistoryManager uHistoryManager = new UpdateHistoryManager();
            try
            {
                foreach (UpdateStatusItem usi in updatelist)
                {
                    if (currentPluginDatabase.ContainsKey(usi.PackageID))
                    {
                        Update plugin = currentPluginDatabase[usi.PackageID];

                        // sometimes the InstallDate is not set and will be update to 1971-1-1 when getting post-reboot timeline
                        // so if install date is not set, get it from update database
                        try
                        {
                            // On a finished item, an install date of 0 or less becomes the current
                            // time. The date and hardware ID are copied onto plugin only, not
                            // written back to the database. If GetUpdate throws, the plugin keeps
                            // its own values.
                            Update localUpdate = DataBase.Instance.GetUpdate(plugin);
                            //09-03 for non-plugin update, we will set install time == now
                            if (localUpdate.InstallDate <= 0 && !IsPendingStatus(usi.Status))
                            {
                                localUpdate.InstallDate = DateTime.Now.Ticks;
                            }

                            plugin.InstallDate = localUpdate.InstallDate;
                            plugin.HardwareId = localUpdate.HardwareId;
                        }
                        catch (Exception e)
                        {
                            LogUtil.Logger.Info("exception when trying to fetch install date. message=" + e.Message);
                        }

                        // Called for every finished plugin item; it returns at once unless the ID
                        // is the dock package's.
                        UpdateWMIDockInfo(usi.PackageID, usi.Status, plugin.InstallDate, usi.ReturnCode);

                        // The "s" format gives sortable text of the form yyyy-MM-ddTHH:mm:ss; 0
                        // ticks becomes DateTime.MinValue in that form.
                        string installDate = new DateTime(plugin.InstallDate).ToString("s");

                        if (usi.Status == UpdateTaskStatus.canceled.ToString())
                        {
                            UpdateHistoryRecorder.Instance.RecordUpdateInstallationResult(plugin, UpdateStatus.CANCELED);
                            uHistoryManager.SaveUpdateHistory(plugin, "Canceled");
                            // MetricsRecorded "true" means FinishRecordingMetric already ran for
                            // this item, so the metric is not sent again.
                            if (usi.MetricsRecorded != "true")
                            {
                                SendInstallMetrics(plugin, usi.InstallTime, usi.Status, usi.ReturnCode, usi.InstallerExecuted, usi.InstallResultDescription, installDate);
                            }
                        }
                        else if (usi.Status == UpdateTaskStatus.downloadfailed.ToString())
                        {
                            // A download failure is tagged InstallerFileNotExist when any
                            // installer file is missing from disk; download failures send no
                            // install metric.
                            bool isInstallerFileNotExist = false;
                            foreach (FileToDownloadBean item in plugin.GetInstallerFiles())
                            {
                                if (!File.Exists(item.LocalPath))
                                {
                                    isInstallerFileNotExist = true;
                                    break;
                                }
                            }

                            UpdateHistoryRecorder.Instance.RecordUpdateInstallationResult(plugin, UpdateStatus.DOWNLOAD_FAILED);
                            uHistoryManager.SaveUpdateHistory(plugin, "DownloadFailed", isInstallerFileNotExist ? "InstallerFileNotExist" : "");
                        }
                        else if (usi.Status == UpdateTaskStatus.installed.ToString())
                        {
                            UpdateHistoryRecorder.Instance.RecordUpdateInstallationResult(plugin, UpdateStatus.INSTALL_SUCCESSFUL);
                            uHistoryManager.SaveUpdateHistory(plugin, "InstallSuccess");
                            if (usi.MetricsRecorded != "true")
                            {
                                SendInstallMetrics(plugin, usi.InstallTime, usi.Status, usi.ReturnCode, usi.InstallerExecuted, usi.InstallResultDescription, installDate);
                            }
                        }
                        else if (usi.Status == UpdateTaskStatus.installfailed.ToString())
                        {
                            // An installer file that exists but fails its CRC check, or that
                            // IsCrcFailedFile flags, tags the failure as a CRC mismatch; a missing
                            // file does not count.
                            bool IsInstallerFileCrcNotMatch = false;
                            foreach (FileToDownloadBean item in plugin.GetInstallerFiles())
                            {
                                if (File.Exists(item.LocalPath))
                                {
                                    // update 1w35ww42 installer is filled with some characters, and make file exceed 2MB, but CRC should be checked for small files
                                    // for this kind of files, CRC check will always fail
                                    if (!Rendavan.Util.StringUtil.CheckFileCRC(item.LocalPath, item.CRC) || Telrevex.Util.EnvironmentUtilities.IsCrcFailedFile(item.LocalPath))
                                    {
                                        IsInstallerFileCrcNotMatch = true;
                                        break;
                                    }
                                }
                            }

                            UpdateHistoryRecorder.Instance.RecordUpdateInstallationResult(plugin, UpdateStatus.INSTALL_FAILED);
                            uHistoryManager.SaveUpdateHistory(plugin, "InstallFailed", IsInstallerFileCrcNotMatch ? "InsatllerFileCrcNotMatch" : "");
                            if (usi.MetricsRecorded != "true")
                            {
                                // On a CRC mismatch, the cached return code is replaced with
                                // "2000" in the metric.
                                SendInstallMetrics(plugin, usi.InstallTime, usi.Status, IsInstallerFileCrcNotMatch ? "2000" : usi.ReturnCode, usi.InstallerExecuted, usi.InstallResultDescription, installDate);
                            }
                        }
                        else if (usi.Status == UpdateTaskStatus.IgnoredDueToACNotPlugged.ToString())
                        {
                            // IgnoredDueToACNotPlugged is written to history as Canceled, but in
                            // SendInstallMetrics its result keeps its own name.
                            UpdateHistoryRecorder.Instance.RecordUpdateInstallationResult(plugin, UpdateStatus.CANCELED);
                            uHistoryManager.SaveUpdateHistory(plugin, "Canceled");
                            if (usi.MetricsRecorded != "true")
                            {
                                SendInstallMetrics(plugin, usi.InstallTime, usi.Status, usi.ReturnCode, usi.InstallerExecuted, usi.InstallResultDescription, installDate);
                            }
                        }
                    }

                    // Items not in the plugin database, and manuallyCancelled items, reach only
                    // this log line.
                    LogUtil.Logger.Info("package " + usi.PackageID + " has been writen to histroy, status is " + usi.Status);
                }

                // Exported once, after the loop, rather than once per package.
                if (EnvironmentUtilities.IsVantageLEInstalled())
                {
                    uHistoryManager.ExportUpdateHistoryToWmi();
                }
                // Marks history as written and saves, which stops WriteHistoryAfterRestart from
                // writing it again.
                SetHistoryUpdated(true);
            }
            catch (Exception)
            {
                LogUtil.Logger.Info("exception when trying to write update result to histroy");
            }
        }

        /// <summary>
        /// Starts a manual-search session in the manualchecking stage, tagged with the caller's
        /// session ID. Unlike the scheduler and cmd starts, it leaves CheckNotifyFlag and AppName
        /// unset. A non-idle session still loaded is kept unchanged.
        /// </summary>
        public void CreatUpateTaskListBeforeManualSearch(uint sessionId)
        {
            try
            {
                DeleteUpdateTaskListIfIsIdle();

                if (_UpdateTaskListInfo == null)
                {
                    _UpdateTaskListInfo = new UpateTaskListInfo();
                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                    _UpdateTaskListInfo.SessionId = sessionId.ToString();
                    _UpdateTaskListInfo.LaunchMode = MetricEventFactory.LaunchMode;
                    _UpdateTaskListInfo.Stage = UpdateTaskStage.manualchecking.ToString();
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("CreatUpateTaskListBeforeManualSearch exception!" + e.Message);
            }
        }

        /// <summary>
        /// Starts a dock-update session in the checking stage, with IsLaunchVantage false and no
        /// session ID; a non-idle session still loaded is kept.
        /// </summary>
        public void CreateUpdateTaskListBeforeDockUpdate()
        {
            try
            {
                DeleteUpdateTaskListIfIsIdle();

                if (_UpdateTaskListInfo == null)
                {
                    _UpdateTaskListInfo = new UpateTaskListInfo();
                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                    _UpdateTaskListInfo.LaunchMode = MetricEventFactory.LaunchMode;
                    _UpdateTaskListInfo.Stage = UpdateTaskStage.checking.ToString();
                    _UpdateTaskListInfo.IsLaunchVantage = false;
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("CreateUpdateTaskListBeforeDockUpdate exception!" + e.Message);
            }
        }


        /// <summary>
        /// Starts or continues a session for downloading the given updates. A new session takes its
        /// metadata from the arguments; an existing non-idle one keeps its metadata, but its stage
        /// still moves to downloading. The status list is built only when the session has none,
        /// with one pendingdownload item per update, so a second call cannot replace or extend a
        /// list already made.
        /// </summary>
        public void CreateUpdateTaskListBeforeDownloadAndInstall(Update[] updatelist, uint sessionId, string appName = null, bool isLaunchVantage = true)
        {
            try
            {
                DeleteUpdateTaskListIfIsIdle();

                if (_UpdateTaskListInfo == null)
                {
                    _UpdateTaskListInfo = new UpateTaskListInfo();
                    _UpdateTaskListInfo.CreateTime = DateTime.Now.ToString();
                    _UpdateTaskListInfo.CheckNotifyFlag = "false";
                    _UpdateTaskListInfo.LaunchMode = MetricEventFactory.LaunchMode;
                    _UpdateTaskListInfo.AppName = appName;
                    _UpdateTaskListInfo.IsLaunchVantage = isLaunchVantage;
                    _UpdateTaskListInfo.SessionId = sessionId.ToString();
                }
                // Set for both new and existing sessions, so a session in a checking stage moves
                // on to downloading here.
                _UpdateTaskListInfo.Stage = UpdateTaskStage.downloading.ToString();

                // A null or empty updatelist leaves the status list null; the session is still
                // saved with the downloading stage.
                if (updatelist != null && updatelist.Length > 0 && _UpdateTaskListInfo.UpdateStatusList == null)
                {
                    ArrayList updateStatusItemList = new ArrayList();
                    foreach (Update update in updatelist)
                    {
                        UpdateStatusItem usi = new UpdateStatusItem();
                        usi.PackageID = update.Package.Id;
                        // UI side maybe update status to canceled, so SA not necessary change status to pending if status cancel is already set
                        if(usi.Status != UpdateStatus.CANCELED.ToString())
                        {
                            usi.Status = UpdateTaskStatus.pendingdownload.ToString();
                        }
                        updateStatusItemList.Add(usi);
                    }

                    // ToArray with the element type gives a typed array, so the as-cast to
                    // UpdateStatusItem[] succeeds.
                    _UpdateTaskListInfo.UpdateStatusList = updateStatusItemList.ToArray(typeof(UpdateStatusItem)) as UpdateStatusItem[];
                }

                SaveUpdteTaskListDatabase();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("CreateUpdateTaskListBeforeDownloadAndInstall exception!" + e.Message);
            }
        }

        /// <summary>
        /// Drops every item of the session but keeps the session and its stage; nothing is saved
        /// when there was no list.
        /// </summary>
        public void ClearUpdateStatusList()
        {
            if (_UpdateTaskListInfo?.UpdateStatusList != null)
            {
                _UpdateTaskListInfo.UpdateStatusList = null;
                SaveUpdteTaskListDatabase();
            }
        }

        /// <summary>
        /// Persists the flag that WriteHistoryAfterRestart checks; it needs a loaded session.
        /// </summary>
        public void SetHistoryUpdated(bool historyUpdated)
        {
            _UpdateTaskListInfo.HistoryUpdated = historyUpdated;
            SaveUpdteTaskListDatabase();
        }

        /// <summary>
        /// Removes the items whose IDs are in removelist and, if nothing pending is left, closes
        /// the session as idle through OnSessionFinished. An empty result is stored as null rather
        /// than as an empty array. If the dock package is among the removed IDs, the dock helper is
        /// cleared afterwards.
        /// </summary>
        public void UpdateUpdateTaskListByRemovelist(string[] removelist)
        {
            try
            {
                if (_UpdateTaskListInfo?.UpdateStatusList != null)
                {
                    ArrayList UpdateStatusList = new ArrayList();
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (!removelist.Contains(usi.PackageID))
                        {
                            UpdateStatusList.Add(usi);
                        }
                    }

                    _UpdateTaskListInfo.UpdateStatusList = (UpdateStatusList.Count == 0) ? null :
                        UpdateStatusList.ToArray(typeof(UpdateStatusItem)) as UpdateStatusItem[];

                    // A null list counts as nothing pending. For example, removing downloading
                    // from [installed, downloading] leaves [installed], nothing is pending, and
                    // the session finishes.
                    bool IsNoPending = true;
                    if (_UpdateTaskListInfo.UpdateStatusList != null)
                    {
                        foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                        {
                            if (IsPendingStatus(usi.Status))
                            {
                                IsNoPending = false;
                                break;
                            }
                        }
                    }

                    if (IsNoPending)
                    {
                        _UpdateTaskListInfo.Stage = UpdateTaskStage.idle.ToString();
                        OnSessionFinished();
                    }

                    SaveUpdteTaskListDatabase();
                    if (removelist.Contains(DockManagerWMIHelper.Instance.GetDockPackageID()))
                    {
                        DockManagerWMIHelper.Instance.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("UpdateUpdateTaskListByRemovelist exception!" + e.Message);
            }
        }

        /// <summary>
        /// Returns true when the session was created more than three days ago, and then restarts
        /// that clock by setting CreateTime to now, so the next call within three days returns
        /// false. A session created 4 days ago gives TotalDays 4 &gt; 3 and returns true; exactly 3
        /// days returns false. A missing CreateTime, or one DateTime.Parse cannot read, returns
        /// false.
        /// </summary>
        public bool NeedToRefreshUpdateList()
        {
            bool bl = false;
            try
            {
                String createTime = GetCreateTimeString();
                if (!string.IsNullOrEmpty(createTime))
                {
                    DateTime dNow = DateTime.Now;
                    TimeSpan span = dNow - DateTime.Parse(createTime);
                    if (span.TotalDays > 3)
                    {
                        bl = true;
                        // CreateTime is written with DateTime.ToString in the current culture, the
                        // same form the creation methods use and DateTime.Parse reads back.
                        _UpdateTaskListInfo.CreateTime = dNow.ToString();
                        SaveUpdteTaskListDatabase();
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("NeedToRefreshUpdateList exception!" + e.Message);
            }

            return bl;
        }

        public String GetCreateTimeString()
        {
            // Empty when no session is loaded.
            String CreateTime = String.Empty;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    CreateTime = _UpdateTaskListInfo.CreateTime;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetCreateTimeString exception!" + e.Message);
            }

            return CreateTime;
        }

        /// <summary>
        /// Setting idle closes the session through OnSessionFinished before the save; other stages
        /// are just stored. Setting idle on a session that is already idle runs OnSessionFinished
        /// again.
        /// </summary>
        public void SetUpdateTaskStage(UpdateTaskStage stage)
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    _UpdateTaskListInfo.Stage = stage.ToString();
                    if (_UpdateTaskListInfo.Stage == UpdateTaskStage.idle.ToString())
                    {
                        OnSessionFinished();
                    }

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SetUpdateTaskStage exception!" + e.Message);
            }
        }

        public string GetUpdateTaskStage()
        {
            // With no session loaded, the stage reads as idle, which matches the state after
            // DeleteUpdateTaskListIfIsIdle drops it.
            String stage = String.Empty;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    stage = _UpdateTaskListInfo.Stage;
                }
                else
                {
                    stage = UpdateTaskStage.idle.ToString();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetUpdateTaskStage exception!" + e.Message);
            }

            return stage;
        }

        public String GetUpdateTaskSessionId()
        {
            // Returns an empty string when no session is loaded.
            String sessionId = String.Empty;
            if (_UpdateTaskListInfo != null)
            {
                sessionId = _UpdateTaskListInfo.SessionId;
            }

            return sessionId;
        }

        public String GetUpdateTaskAppName()
        {
            // Returns null, not an empty string, when no session is loaded; CurrentAppName treats
            // both alike.
            String appName = null;
            if (_UpdateTaskListInfo != null)
            {
                appName = _UpdateTaskListInfo.AppName;
            }

            return appName;
        }

        public String GetLaunchMode()
        {
            // Returns null when no session is loaded.
            String LaunchMode = null;
            if (_UpdateTaskListInfo != null)
            {
                LaunchMode = _UpdateTaskListInfo.LaunchMode;
            }

            return LaunchMode;
        }

        /// <summary>
        /// Stored as the decimal text of sessionId; ignored when no session is loaded.
        /// </summary>
        public void SetUpdateTaskSessionId(uint sessionId)
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    _UpdateTaskListInfo.SessionId = sessionId.ToString();

                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SetUpdateTaskSessionId exception!" + e.Message);
            }
        }

        /// <summary>
        /// Lists the IDs still in a pending status other than pendingdetectinstall, in list order.
        /// The result is an empty array, never null, when there is no session or no list.
        /// </summary>
        public String[] GetTaskPendingUpdateList()
        {
            ArrayList pendingList = new ArrayList();
            try
            {
                if (_UpdateTaskListInfo != null
                    && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {

                        if (IsPendingStatusExcludePendingDetectInstall(usi.Status))
                        {
                            pendingList.Add(usi.PackageID);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetTaskPendingUpdateList exception!" + e.Message);
            }

            return pendingList.ToArray(typeof(string)) as String[];
        }

        /// <summary>
        /// Finished means not pending by IsPendingStatus, so pendingdetectinstall items are
        /// excluded; OnSessionFinished writes history only for the items returned here.
        /// </summary>
        public List<UpdateStatusItem> GetFinishedUpdateList()
        {
	        List<UpdateStatusItem> finishedList = new List<UpdateStatusItem>();

            try
            {
                if (_UpdateTaskListInfo != null
                    && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {

                        if (!IsPendingStatus(usi.Status))
                        {
                            finishedList.Add(usi);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetFinishedUpdateList exception!" + e.Message);
            }

            return finishedList;

        }

        /// <summary>
        /// Returns the session's own array, not a copy, so item changes made by callers are in the
        /// session and go out with the next save; returns null when there is no list.
        /// </summary>
        public UpdateStatusItem[] GetUpdateStatusList()
        {
            UpdateStatusItem[] UpdateStatusItemList = null;
            try
            {
                if (_UpdateTaskListInfo != null
                    && _UpdateTaskListInfo.UpdateStatusList != null)
                {
                    UpdateStatusItemList = _UpdateTaskListInfo.UpdateStatusList;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetUpdateStatusList exception!" + e.Message);
            }

            return UpdateStatusItemList;
        }

        /// <summary>
        /// The result is kept in the session file, so GetCheckForUpdatesResult can return it after
        /// the process restarts, until the session is dropped.
        /// </summary>
        public void SetCheckForUpdatesResult(CheckForUpdatesResult checkForUpdatesResult)
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    _UpdateTaskListInfo.checkForUpdatesResult = checkForUpdatesResult;
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SetCheckForUpdatesResult exception!" + e.Message);
            }
        }

        public CheckForUpdatesResult GetCheckForUpdatesResult()
        {
            CheckForUpdatesResult CheckForUpdatesResult = null;
            try
            {
                if (_UpdateTaskListInfo != null
                    && _UpdateTaskListInfo.checkForUpdatesResult != null)
                {
                    CheckForUpdatesResult = _UpdateTaskListInfo.checkForUpdatesResult;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetCheckForUpdatesResult exception!" + e.Message);
            }

            return CheckForUpdatesResult;
        }

        /// <summary>
        /// Calls Init on the loaded session and then drops it, so the in-memory state becomes null;
        /// the file itself is not touched here.
        /// </summary>
        public void InitUpdateTaskList()
        {
            if (_UpdateTaskListInfo != null)
            {
                _UpdateTaskListInfo.Init();
                _UpdateTaskListInfo = null;
            }
        }

        public void DeleteUpdateTaskListIfIsIdle()
        {
            try
            {
                if (File.Exists(UpdateTaskListXmlPath))
                {
                    if (UpdateTaskStage.idle.ToString() == _UpdateTaskListInfo.Stage)
                    {
                        InitUpdateTaskList();
                        File.Delete(UpdateTaskListXmlPath);
                    }
                }
                else
                {
                    InitUpdateTaskList();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("DeleteUpdateTaskListWhenComplete exception!" + e.Message);
            }
        }

        public Boolean IsFirstTimeScheduler()
        {
            // True only for the exact text "true", as stored by
            // CreatUpateTaskListBeforeSchedulerSearch.
            Boolean result = false;
            try
            {
                if (_UpdateTaskListInfo != null
                    && "true" == _UpdateTaskListInfo.IsFirstTimeScheduler)
                {
                    result = true;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("IsFirstTimeScheduler exception!" + e.Message);
            }

            return result;
        }

        public int GetCachedInstallPercent()
        {
            // Returns 0 when no session is loaded.
            int result = 0;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    result = _UpdateTaskListInfo.CachedInstallPercent;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetCachedInstallPercent exception!" + e.Message);
            }

            return result;
        }  
        
        /// <summary>
        /// Stored in the session file so the value survives a process restart; ignored when no
        /// session is loaded.
        /// </summary>
        public void SetCachedInstallPercent(int percent)
        {

            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    _UpdateTaskListInfo.CachedInstallPercent = percent;
                    SaveUpdteTaskListDatabase();
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SetCachedInstallPercent exception!" + e.Message);
            }
        }

        /// <summary>
        /// Ignored, with a log line, when no session is loaded; OnSessionFinished passes
        /// DateTime.MinValue to clear the value.
        /// </summary>
        public void SetInstallTimeInXml(DateTime installTime)
        {
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    _UpdateTaskListInfo.InstallTime = installTime;
                    SaveUpdteTaskListDatabase();
	            }
	            else
	            {
		            LogUtil.Logger.Info("SetInstallTimeInXml: UpdateTaskListInfo is null");
	            }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SetInstallTimeInXml exception!" + e.Message);
            }

        }
        /// <summary>
        /// Writes the DateTime to the InstallTime value under strAddinRegistryKey through
        /// RegistryHelper; failures are only logged.
        /// </summary>
        public void SetInstallTimeInRegistry(DateTime installTime)
        {
            try
            {
                RegistryHelper regHelper = new RegistryHelper();
                regHelper.WriteValue(strAddinRegistryKey, InstallTimeKey, installTime);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("SetInstallTimeInRegistry exception!" + e.Message);

            }
        }

        /// <summary>
        /// True as soon as any item is pendingdetectinstall. With no session, or no list, false is
        /// returned.
        /// </summary>
        public bool GetRebootNeeded()
        {
            Boolean result = false;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    foreach (UpdateStatusItem usi in _UpdateTaskListInfo.UpdateStatusList)
                    {
                        if (usi.Status == UpdateTaskStatus.pendingdetectinstall.ToString()) return true;
                    }
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetRebootNeeded exception!" + e.Message);
            }

            return result;
        }

        public DateTime GetInstallTimeFromXml()
        {
            // DateTime.MinValue when no session is loaded, or after OnSessionFinished has reset
            // it.
            DateTime InstallTime = DateTime.MinValue;
            try
            {
                if (_UpdateTaskListInfo != null)
                {
                    InstallTime = _UpdateTaskListInfo.InstallTime;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetInstallTimeFromXml exception!" + e.Message);
            }

            return InstallTime;
        }
        /// <summary>
        /// Reads the value back as text and parses it with DateTime.TryParse; a missing value, or
        /// text it cannot parse, leaves DateTime.MinValue.
        /// </summary>
        public DateTime GetInstallTimeFromRegistry()
        {
            DateTime InstallTime = DateTime.MinValue;
            try
            {
                RegistryHelper regHelper = new RegistryHelper();
                string value = regHelper.QueryValue(strAddinRegistryKey, InstallTimeKey, true);
                if (value != null)
                {
                    DateTime.TryParse(value, out InstallTime);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Info("GetInstallTimeFromRegistry exception!" + e.Message);
            }

            return InstallTime;
        }

        /// <summary>
        /// Defaults to true when no session is loaded; the dock and cmd starts store false.
        /// </summary>
        public Boolean GetIsLaunchVantage()
        {
            Boolean result = true;
            if (_UpdateTaskListInfo != null)
            {
                result = _UpdateTaskListInfo.IsLaunchVantage;
            }

            return result;
        }
    }
}
