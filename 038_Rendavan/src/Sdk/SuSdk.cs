using System;
using System.Collections.Generic;

using Rendavan.Engine;
using Rendavan.Engine.Process;
using Rendavan.Engine.Task;
using Telrevex.FileDownloader;
using Rendavan.Environment;
using Rendavan.Util;

using Telrevex.Util;

using System.IO;
using Rendavan.Beans;
using Common;
using System.Collections;
using System.Management;
using Rendavan.UpdateHistory;
using System.Diagnostics;
using System.Windows.Forms;
using Evritra.VantageService.Utilities.LogUtil;
using Telrevex.Util.Enum;
using Telrevex.XmlPackageProcessor;
using Rendavan.Nls;
using Telrevex.Helpcenter;
using global::System;
using Common.telrevex_util;
using Rendavan.Sdk.Event;


namespace Rendavan.Sdk
{
    /// <summary>
    /// Process-wide facade over the update engine. It keeps one current Task, which each operation
    /// replaces, so progress, cancel and pause always act on the most recent task.
    /// </summary>
    public class SuSdk
    {
        #region Variables
        private static SuSdk instance = null;
        private static string startMode = "";
        private Rendavan.Engine.DataBase db;
        private EnvironmentManager env;
        private static object lockInstance = new object();
        private Telrevex.UNC_Authenticator.UNCAuthenticator unc = null;
        private Task task = null;
        // Keys
        private const string PRODUCT_KEY = @"SOFTWARE\Evritra\System Update";
        private const string VALUE_DIRECTORY = @"InstallationDir";
        private const string LAUNCHED = @"LastLaunchedArgs";
        private const string keyname = "disabled";
        private const string APPNAME = "Rendavan";
        private string appName = "TVSUAPPLICATION";
        private const string REGISTRY_SUBKEY = @"SOFTWARE\Evritra\MND\" + "TVSUAPPLICATION" + @"\";
        private const string UNC = "NetPath";//UNC path
        private bool isInstallAfterReboot = false;
        #endregion
        #region Properties
        /// <summary>
        /// Indicated how the application be launched
        /// manual : oem_package_instars_applicable manual
        /// quiet :oem_package_instars_applicable quiet
        /// silent :oem_package_install_silent
        /// </summary>
        public static string StartMode
        {
            get
            {
                return SuSdk.startMode;
            }
            set
            {
                SuSdk.startMode = value;
            }
        }
        #endregion
        #region "Helper functions."

        public bool IsAplicationEnabled()
        {
            try
            {
                // The Disable setting is compared case-insensitively, so "yes" or "Yes" also
                // disables. Any other value, or none, leaves the application enabled.
                if (string.Compare(Convert.ToString(this.env.Disable), "YES", true) == 0)
                {
                    return false;
                }
            }
            catch (NullReferenceException e)
            {
                Console.WriteLine(e.Message.ToString());
            }
            return true;
        }

        #endregion

        // Singleton
        private SuSdk()
        {
        }

        #region Methods
        /// <summary>
        /// Singleton Method
        /// </summary>
        /// <returns></returns>
        public static SuSdk Instance
        {
            get
            {
                // Lazy creation under lockInstance, so only one instance is built and started.
                lock (lockInstance)
                {
                    if (instance == null)
                    {
                        instance = new SuSdk();
                        instance.StartApplication();
                    }
                    return instance;
                }
            }
            
        }

        /// <summary>
        /// Initializes the System Startup
        /// </summary>
        private void StartApplication()
        {
            env = EnvironmentManager.Instance;
            try
            {
                // Logged at Error level, presumably so the runtime version appears even when lower
                // log levels are filtered out.
                LogUtil.Logger.Error("Application runs with the framework: " + System.Environment.Version.ToString());
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Unable to detect the version, e:" + e.Message);
            }

            // When disabled, the database and environment are closed before the process exits.
            if (!this.IsAplicationEnabled())
            {
                ShutDownApplication();
                LogUtil.Logger.Warn("The application is disabled, then we must finish right here.");
                if (Rendavan.Util.DllImportWrapper.KillProcessFunc != null)
                {
                    Rendavan.Util.DllImportWrapper.KillProcessFunc("UNCServer.exe");
                }
                Rendavan.Util.Tools.SUExitEnvironment();
            }
            // Runs only if SUExitEnvironment returned. Every later call relies on db being set
            // here.
            db = Rendavan.Engine.DataBase.Instance;
            Rendavan.Beans.Update.Language = NlsResources.Instance.ActiveLanguage;            
            LogUtil.Logger.Info("Starting the Application");
        }

        /// <summary>
        /// Transform an system.Collections.Array to a Rendavan.Beans.Update
        /// </summary>
        /// <param name="alist"></param>
        /// <returns></returns>
        private Update[] ArrayListToUpdate(ArrayList alist)
        {
            if (alist == null)
            {
                // A null task response becomes an empty array, so callers can read Length without
                // a null check.
                return (Update[])(new ArrayList()).ToArray(typeof(Update));
            }
            else
            {
                return (Update[])alist.ToArray(typeof(Update));
            }
        }
        /// <summary>
        /// Stops the SDK and shutdowns everything
        /// </summary>
        public void ShutDownApplication()
        {
            try
            {
                if (this.db != null)
                {
                    this.db.ShutDownDataBase();
                }
                this.env.closeEM();
                LogUtil.Logger.Info("Shut Down the Application");
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Error shutting down the application, e: " + e.Message);
            }
            finally
            {
                // Cleared even if shutdown failed, so the next Instance access builds and starts a
                // fresh object.
                instance = null;
            }
        }

        /// <summary>
        /// Retrieve the applicable updates
        /// </summary>
        /// <param name="executeType"></param>
        /// <returns></returns>
        public Update[] GetApplicableUpdates(Telrevex.Helpcenter.LocalRepository.searchingFolderDelegate spd, showErrMsgDelegate sed, ExecuteType executeType, bool isCmdNeedFilter)
        {
            //System Update or SuperManagement feature  enable
            EnvironmentManager.IsOfferEnabled();

            // Throws HelpCenterInvalidServerException before any task starts if the server URL
            // does not begin with the expected prefix.
            CheckServerURL();

            LogUtil.Logger.Info("Get Applicable Updates");
            task = new ApplicableUpdatesTask(executeType == Telrevex.Util.Enum.ExecuteType.DownloadUpdates, isCmdNeedFilter);
            ((ApplicableUpdatesTask)task).spDelegate = spd;
            ((ApplicableUpdatesTask)task).seDelegate = sed;
            task.StartExecution();
            LogUtil.Logger.Info("Return Applicable Updates");
            // Steps run in order: drop updates whose external files are missing or bad, remove
            // duplicates, apply the package-type policy, then record the result as Applicable.
            ArrayList downloadedUpdates = RemoveDownloadFailedUpdates((ArrayList)task.Response);
            
            Update[] upArr = ArrayListToUpdate(RemoveUpdatesByPackageTypePolicy(downloadedUpdates, executeType, isCmdNeedFilter));
            //save the applicable updates which is retrun after removeing package type policy to updatehistory db
            SaveApplicableUpdatesInHistoryDatabase(upArr);

            // The session's stored exception is surfaced only when nothing is applicable. If some
            // updates were found, it is ignored.
            if (upArr.Length == 0 && task.Session.Gex != null)
            {
                throw task.Session.Gex;
            }
            else if (upArr.Length == 0 || !HasCriticalUpdates(upArr))
            {
                try
                {
                    bool supportCenterExist = false;
                    // The result of this scan is never used, and any error in it is swallowed.
                    foreach (string lrData in EnvironmentManager.Instance.AryStrLocalRepositories)
                    {
                        if (lrData.ToUpper() == "SUPPORTCENTER")
                        {
                            supportCenterExist = true;
                            break;
                        }
                    }

                    
                }
                catch
                {
                }
            }

            return upArr;
        }

        /// <summary>
        /// save the applicable updates to updatehistory database to sync the updates status
        /// </summary>
        /// <param name="updates"></param>
        private void SaveApplicableUpdatesInHistoryDatabase(Update[] updates)
        {
            UpdateHistoryManager uhm = new UpdateHistoryManager();
            foreach (Update up in updates)
            {
                // Every update is recorded as Applicable. The WMI export runs only when
                // EnvironmentUtilities.IsVantageLEInstalled returns true.
                uhm.SaveUpdateHistory(up, "Applicable", "");
            }
            
            if (EnvironmentUtilities.IsVantageLEInstalled())
            {
                uhm.ExportUpdateHistoryToWmi();
            }
        }

        /// <summary>
        /// When using UpdateRetriever Service, do a check to ensure the the server URL is valid, otherwise it will error on WU service
        /// </summary>
        private void CheckServerURL()
        {
            // The check uses a lowercase prefix match, so it ignores the case of the configured
            // URL but not extra text before the prefix.
            if (!EnvironmentManager.Instance.SelectionServer.ToLower().StartsWith(EnvironmentManager.Instance.OfficialServer.ToLower()))//the server URL must be the official download server
            {
                LogUtil.Logger.Error("The server URL is invalid, pls check the configuration and try again!:" + EnvironmentManager.Instance.SelectionServer);
                throw new HelpCenterInvalidServerException();
            }
        }

        /// <summary>
        /// To remove the found but download failed updates from the applicable updates, and add into update historydatabase for export wmi
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private ArrayList RemoveDownloadFailedUpdates(ArrayList list)
        {
            if (list != null)
			{
				// After RemoveAt the index is decremented so the element shifted into slot i is
				// not skipped. The inner break stops the now-removed update from being checked
				// again.
				for (int i = 0; i < list.Count; i++)
				{
					Update up = (Update)list[i];
                    if (up != null)
                    {
                        foreach (FileToDownloadBean fb in up.GetExternalFiles())
                        {
							// The update is dropped on its first external file that is missing or
							// has a wrong CRC. Updates with no external files are always kept.
							if (File.Exists(fb.LocalPath) == false || StringUtil.CheckFileCRC(fb.LocalPath, fb.CRC) == false)
							{
								list.RemoveAt(i);
								i--;

								string errorCode = File.Exists(fb.LocalPath) == false ? UpdateAdditionalInfoForWmi.ExternalFileNotExist : UpdateAdditionalInfoForWmi.ExternalFileCrcNotMatch;

								UpdateHistoryManager uhm = new UpdateHistoryManager();
								uhm.SaveUpdateHistory(up, "NotApplicable", errorCode);

								LogUtil.Logger.Info(string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..",up.Title, up.LocalPath));
								break;
							}
						}
					}                    
				}
			}
            // Duplicates are removed after the failed ones, so a failed copy cannot shadow a good
            // one that has the same Id.
            return RemoveDuplicateIDs(list);
        }

        /// <summary>
        /// To remove the updates by the package typ policy from the applicable updates, and add into update historydatabase for export wmi
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private ArrayList RemoveUpdatesByPackageTypePolicy(ArrayList list, ExecuteType executeType, bool isCmdNeedFilter)
        {
            // If no branch sets isFilterMatched, the input list is returned as is, including null.
            // A matched filter returns a new list that may be empty.
            ArrayList newAlist = new ArrayList();
            bool isFilterMatched = false;
            switch (executeType)
            {
                case ExecuteType.AutoUpdate://auto mode does not always has the use cases from UI change, then it will always use below logic:Filter/No Filter
                case ExecuteType.CheckUpdates://user check mode still need to keeep the old logic: No Filter/Filter
                    if ((executeType == ExecuteType.AutoUpdate) || ((executeType == ExecuteType.CheckUpdates) && isCmdNeedFilter))//auto(UI change) , checkupdates with filter 
                    {
                        // A null AutoPackageTypeFilterValue falls back to the general filter
                        // switch, judged without the auto checkboxes. False applies no filter at
                        // all.
                        if (EnvironmentManager.Instance.AutoPackageTypeFilterValue == null)//fall back to use original logic,-no use case
                        {
                            if (EnvironmentManager.Instance.PackageTypeFilterEnabled)
                            {
                                isFilterMatched = true;
                                if (list != null)
                                {
                                    for (int i = 0; i < list.Count; i++)
                                    {
                                        Update update = (Update)list[i];
                                        if (update != null && CheckIfUpdateMeetConfiguredPackageTypePolicy(update, false/*not need to check auto checkbox when below packages filter*/))
                                        {
                                            newAlist.Add(list[i]);
                                        }
                                    }
                                }
                            }
                        }
                        else if (EnvironmentManager.Instance.AutoPackageTypeFilterValue.Value == true)//only handle the true because 1. it is for auto; 2.false means No Filter that equals to all value be false
                        {
                            isFilterMatched = true;
                            if (list != null)
                            {
                                for (int i = 0; i < list.Count; i++)
                                {
                                    Update update = (Update)list[i];
                                    if (update != null && CheckIfUpdateMeetConfiguredPackageTypePolicy(update, true/*use auto check box for device auto filter*/))
                                    {
                                        newAlist.Add(list[i]);
                                    }
                                }
                            }
                        }
                    }
                    break;
                case ExecuteType.InstallUpdates:
                    // Install always uses the manual checkboxes (isAuto false), whatever the auto
                    // setting is.
                    if (EnvironmentManager.Instance.PackageTypeFilterEnabled)//filter enablde
                    {
                        isFilterMatched = true;
                        if (list != null)
                        {
                            for (int i = 0; i < list.Count; i++)
                            {
                                Update update = (Update)list[i];
                                if (update != null && CheckIfUpdateMeetConfiguredPackageTypePolicy(update, false))
                                {
                                    newAlist.Add(list[i]);
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            if (!isFilterMatched)//fall back to original data
            {
                newAlist = list;
            }

            return newAlist;
        }

        /// <summary>
        /// Returns true only for dock firmware on a machine where IsOnlyVantageLEInstalled returns
        /// true.
        /// </summary>
        private static bool IsAutoUpdateDockForCommercial(bool forDockFirmware)
        {
            EnvironmentUtilitiesWrapper envUtil = new EnvironmentUtilitiesWrapper();
            return (forDockFirmware && envUtil.IsOnlyVantageLEInstalled());
        }

        /// <summary>
        /// An update is allowed when the checkbox for its package type and severity is set. A null
        /// severity or an unknown severity type always yields false. Types other than application,
        /// BIOS, driver and firmware use the "Others" checkboxes.
        /// </summary>
        public bool CheckIfPackageTypeAndSeverityMeetConfiguredPackageTypePolicy(PackageType packageType, SeverityElement severityElement, bool isAuto)
        {
            bool result = false;

            if (packageType == PackageType.APPLICATION)
            {
                if (severityElement != null)
                {
                    switch (severityElement.Type)
                    {
                        case SeverityType.CRITICAL:
                            if (EnvironmentManager.Instance.CriticalApplicationChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.OPTIONAL:
                            if (EnvironmentManager.Instance.OptionalApplicationChecked(isAuto))  
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.RECOMMENDED:
                            if (EnvironmentManager.Instance.RecommendedApplicationChecked(isAuto))  
                            {
                                result = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (packageType == PackageType.BIOS)
            {
                if (severityElement != null)
                {
                    switch (severityElement.Type)
                    {
                        case SeverityType.CRITICAL:
                            if (EnvironmentManager.Instance.CriticalBIOSChecked(isAuto))  
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.OPTIONAL:
                            if (EnvironmentManager.Instance.OptionalBIOSChecked(isAuto))  
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.RECOMMENDED:
                            if (EnvironmentManager.Instance.RecommendedBIOSChecked(isAuto))
                            {
                                result = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (packageType == PackageType.DRIVER)
            {
                if (severityElement != null)
                {
                    switch (severityElement.Type)
                    {
                        case SeverityType.CRITICAL:
                            if (EnvironmentManager.Instance.CriticalDriverChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.OPTIONAL:
                            if (EnvironmentManager.Instance.OptionalDriverChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.RECOMMENDED:
                            if (EnvironmentManager.Instance.RecommendedDriverChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else if (packageType == PackageType.FIRMWARE)
            {
                if (severityElement != null)
                {
                    switch (severityElement.Type)
                    {
                        case SeverityType.CRITICAL:
                            if (EnvironmentManager.Instance.CriticalFirmwareChecked(isAuto))  
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.OPTIONAL:
                            if (EnvironmentManager.Instance.OptionalFirmwareChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.RECOMMENDED:
                            if (EnvironmentManager.Instance.RecommendedFirmwareChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            else
            {
                if (severityElement != null)
                {
                    switch (severityElement.Type)
                    {
                        case SeverityType.CRITICAL:
                            if (EnvironmentManager.Instance.CriticalOthersChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.OPTIONAL:
                            if (EnvironmentManager.Instance.OptionalOthersChecked(isAuto))  
                            {
                                result = true;
                            }
                            break;
                        case SeverityType.RECOMMENDED:
                            if (EnvironmentManager.Instance.RecommendedOthersChecked(isAuto))   
                            {
                                result = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Check if one update is compliant with the package type filter configured
        /// If it matched, return true, or return false
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        private bool CheckIfUpdateMeetConfiguredPackageTypePolicy(Update update, bool isAuto)
        {
            // An update passes only if its own package passes and every coreq update passes,
            // checked recursively. A missing Package or PackageType fails it.
            bool isPackageMatched = true;
            bool isCoreqMatched = true;

            if (update == null)
            {
                return false;
            }

            //check package first
            if (update.Package != null && update.Package.PackageType != null)
            {
                isPackageMatched = CheckIfPackageTypeAndSeverityMeetConfiguredPackageTypePolicy(update.Package.PackageType.Type, update.Package.Severity, isAuto);
            }
            else
            {
                isPackageMatched = false;
            }

            //then every coreq update of the detector must match as well
            if (isPackageMatched == true && update.Detector != null && update.Detector.CoreqUpdates != null)
            {
                for (int i = 0; i < update.Detector.CoreqUpdates.Length; i++)
                {
                    // A coreq chain that loops back to an earlier update would recurse without
                    // end.
                    if (CheckIfUpdateMeetConfiguredPackageTypePolicy(update.Detector.CoreqUpdates[i], isAuto) == false)
                    {
                        isCoreqMatched = false;
                        break;
                    }
                }
            }

            return (isPackageMatched && isCoreqMatched);
        }

        /// <summary>
        /// To remove the updates with the same ID
        /// </summary>
        /// <param name="arr"></param>
        /// <returns></returns>
        private ArrayList RemoveDuplicateIDs(ArrayList arr)
        {
            // This is O(n²) and keeps the first occurrence of each Id, compared without case. Null
            // entries are never removed, and a null Id throws.
            if (arr != null)
            {
                Update up1, up2;

                for (int i = 0; i < arr.Count; i++)
                {
                    up1 = (Update)arr[i];

                    for (int x = i + 1; x < arr.Count; x++)
                    {
                        up2 = (Update)arr[x];

                        if ((up1 != null) && (up2 != null))
                        {
                            if (up1.Id.ToLower() == up2.Id.ToLower())
                            {
                                arr.RemoveAt(x);
                                x--;
                            }
                        }
                    }
                }
            }
            return arr;
        }

        /// <summary>
        /// It install a list of Rendavan.Beans.Update objects
        /// </summary>
        /// <param name="updatesInstall"></param>
        /// <param name="updatesDefer"></param>
        /// <param name="downDelegate"></param>
        /// <returns></returns>
        public Update[] InstallUpdates(Update[] updatesInstall, Update[] updatesDefer, downloadingDelegate downDelegate)
        {
            LogUtil.Logger.Info("Install Updates");
            // This only ever sets isInstallAfterReboot to true and never clears it, so the flag
            // stays set for the life of the instance.
            CheckRebootStatus(updatesInstall);
            task = new InstallUpdatesTask(downDelegate, true);
            ((InstallUpdatesTask)task).InstallDeferred = false;
            task.Deferred = updatesDefer;
            task.Request = updatesInstall;
            task.StartExecution();
            LogUtil.Logger.Info("Return install Updates");
            return ArrayListToUpdate((ArrayList)task.Response);
        }

        /// <summary>
        /// It download a list of updates
        /// </summary>
        /// <param name="updatesInstall"></param>
        /// <param name="updatesDefer"></param>
        /// <param name="downDelegate"></param>
        /// <returns></returns>
        public Update[] DownloadUpdates(Update[] updatesInstall, Update[] updatesDefer, downloadingDelegate downDelegate)
        {
            LogUtil.Logger.Info("Download Updates");
            task = new DownloadUpdatesTask(downDelegate, true);
            task.Deferred = updatesDefer;
            task.Request = updatesInstall;
            task.StartExecution();
            LogUtil.Logger.Info("Return download Updates");
            Update[] result = null;
            // A cancelled download returns null rather than an empty array.
            if (!task.isCancel)
                result = ArrayListToUpdate((ArrayList)task.Response);
            return result;
        }

        /// <summary>
        /// It continue to install a list of updates if the task is stopped
        /// </summary>
        /// <param name="updatesInstall"></param>
        /// <returns></returns>
        public Update[] ContinueToInstallUpdates(Update[] updatesInstall)
        {
            LogUtil.Logger.Info("Continue to install updates");
            task = new ContinueInstallUpdatesTask();
            task.Request = updatesInstall;
            task.StartExecution();
            LogUtil.Logger.Info("Finish installing updates");
            return ArrayListToUpdate((ArrayList)task.Response);
        }
        /// <summary>
        /// Install a Rendavan.Beans.Update objects that was deferred
        /// </summary>
        /// <param name="updatesInstall"></param>
        /// <returns></returns>
        public Update[] InstallDeferredUpdates(Update[] updatesInstall)
        {
            LogUtil.Logger.Info("Install Deferred Updates");
            CheckRebootStatus(updatesInstall);
            task = new InstallUpdatesTask(null, true);
            ((InstallUpdatesTask)task).InstallDeferred = true;
            task.Request = updatesInstall;
            task.StartExecution();
            LogUtil.Logger.Info("Return Install Deferred Updates");
            return ArrayListToUpdate((ArrayList)task.Response);
        }


        private void CheckRebootStatus(Update[] ups)
        {
            if (ups != null)
            {
                foreach (Update up in ups)
                {
                    if (up.Status == UpdateStatus.INSTALL_AFTER_REBOOT)
                    {
                        isInstallAfterReboot = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Retrieve the current Task progress
        /// </summary>
        /// <returns></returns>
        public TaskEvent getCurrentTaskProgress()
        {
            return this.task.Progress;
        }

        /// <summary>
        /// Retrieve the full path of the Readme file of an update
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        public String GetReadme(Update update)
        {
            return GetLicenseOrReadme(update, true);
        }

        /// <summary>
        /// Retrieve the full path of the License of an update
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        public String GetLicense(Update update)
        {
            return GetLicenseOrReadme(update, false);
        }

        private string GetLicenseOrReadme(Update update, bool ReadmeFile)
        {
            LogUtil.Logger.Trace("Getting the license for update: " + update); ;
            LogUtil.Logger.Trace("Getting the Readme files: " + ReadmeFile);
            IList l = new ArrayList();
            FileToDownloadBean fb = null;
            String fileSrc = "";

            l.Add(update);
            if (ReadmeFile == true)
            {
                // Only the first readme or license bean is used. An empty file list throws here
                // instead of returning null.
                fb = (FileToDownloadBean)update.GetReadmeFiles()[0];
                if (fb == null)
                {
                    LogUtil.Logger.Trace("the readme file bean is null");
                    return null;
                }
                fileSrc = fb.LocalPath;
            }

            else
            {
                fb = (FileToDownloadBean)update.GetLicenseFiles()[0];
                if (fb == null)
                {
                    LogUtil.Logger.Trace("the readme file bean is null");
                    return null;
                }
                fileSrc = fb.LocalPath;
            }
            // A file already on disk is returned without downloading. Otherwise a docs task runs,
            // and null is returned if the file still does not exist afterwards.
            if (File.Exists(fileSrc) == true)
            {
                //we already have the file in the disk, then use
                return fileSrc;
            }

            // The docs download replaces the current task, so progress, cancel and pause then
            // apply to it.
            task = new DocsDownloadTask(this.env.IgnoreRMLicCRCSize);
            ((DocsDownloadTask)task).Readme = ReadmeFile;
            task.Request = l;
            task.StartExecution();

            if (File.Exists(fileSrc) == true)
            {
                //we already have the file in the disk, then use
                return fileSrc;
            }

            return null;
        }

        /// <summary>
        /// Reloads the db data in the singleton Rendavan.Engine.DataBase
        /// </summary>
        public void ReloadUpdateData()
        {
            db.LoadUpdateData();
        }

        /// <summary>
        /// Retrieve a list of updates given a status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public Update[] GetUpdatesByStatus(UpdateStatus status)
        {
            return ArrayListToUpdate((ArrayList)this.db.GetUpdateWithStatus(status));
        }

        /// <summary>
        /// Send a Hello Message to retrieve the System Properties
        /// </summary>
        /// <returns></returns>
        public SystemProperties GetSystemProperties()
        {
            // GetSystemProperties talks to the server through HelloTask and reads OS and MTM from
            // the environment afterwards. GetMTMProperties skips the server.
            CheckServerURL();

            LogUtil.Logger.Info("Get the System Properties");

            //Creating and executing the task
            task = new HelloTask();
            task.StartExecution();

            //Here just returning the specfic data for the GUI
            SystemProperties sp = new SystemProperties();
            sp.Os = this.env.QOS;
            sp.OsLanguage = this.env.QOSLang;
            sp.Mtm = this.env.MTM;

            LogUtil.Logger.Info("Return the System Properties");
            return sp;
        }

        /// <summary>
        /// Return MTM system properties only without server communication nor db loading. 
        /// Used to do special checking as skipping MTM check before doing fresh instllation of other software 
        /// </summary>
        /// <returns></returns>
        public SystemProperties GetMTMProperties()
        {
            LogUtil.Logger.Info("Get the System Properties");

            try
            {
                Process[] processes = Process.GetProcesses();
                foreach (Process p in processes)
                {
                    if (StringUtilities.Compare(p.ProcessName, "IA", true))
                    {
                        // The wait is capped at 120000 ms (2 minutes) and applies only to the
                        // first process named IA, compared without case. Failures are only logged.
                        p.WaitForExit(120000); // wait for exit for 2 mins to wait for MTM setting 
                        break;
                    }
                }
            }
            catch (System.Exception)
            {
                LogUtil.Logger.Error("An error occurred while checking if IA is running.");
            }

            //Here just returning the specfic data for the GUI
            SystemProperties sp = new SystemProperties();
            sp.Os = this.env.QOS;
            sp.OsLanguage = this.env.QOSLang;
            sp.Mtm = this.env.MTM;


            LogUtil.Logger.Info("Return the System Properties");
            return sp;
        }

        /// <summary>
        /// Tell if a task is running
        /// </summary>
        /// <returns></returns>
        public bool IsTaskRunning()
        {
            if (task == null)
            {
                LogUtil.Logger.Info("The task is not running and is null");
                return false;
            }

            LogUtil.Logger.Info("Is the task running? "+task.Running);
            return task.Running;
        }

        /// <summary>
        /// This methods cancels the current task, if it exists
        /// </summary>
        public void CancelCurrentTask()
        {
            if (task != null)
            {
                LogUtil.Logger.Info("Cancelling the current Task");
                task.Cancel();
            } else
                //Suppress possible null reference exception of task.Cancel()
                return;
        }

        /// <summary>
        /// Declines an Update
        /// </summary>
        /// <param name="update"></param>
        public void DeclineUpdate(Update update)
        {
            LogUtil.Logger.Info("Decline update");
            try
            {
                this.db.ChangeStatus(update, UpdateStatus.DECLINED);

            }
            catch (Exception e)
            {
                // Errors are logged and passed on to the caller.
                LogUtil.Logger.Error("Unable to decline the update, e:" + e.Message);
                throw;
            }
            LogUtil.Logger.Info("Decline update success");
        }

        /// <summary>
        /// Restore the declined updataes
        /// </summary>
        /// <param name="updates"></param>
        public void RestoreDeclinedUpdates(Update[] updates)
        {
            LogUtil.Logger.Info("Restore Declined updates");
            try
            {
                // A null array throws inside the try and is passed on. One failure stops the
                // remaining updates from being restored and is passed on to the caller.
                foreach (Update update in updates)
                {
                    this.db.ChangeStatus(update, UpdateStatus.PICK_LIST);
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Unable to restore the declined update, e:" + e.Message);
                throw;
            }
            LogUtil.Logger.Info("Restore Declined updates success");
        }

        /// <summary>
        /// Deletes the expired and not supported Updates
        /// </summary>
        public void DeleteExpiredAndNotSupportedUpdates()
        {
            LogUtil.Logger.Info("Deleting expired and not supported");
            this.db.DeleteExpiredAndNotSupportedUpdates();
            LogUtil.Logger.Info("Deleting expired and not supported success");
        }

        private bool HasCriticalUpdates(Update[] ups)
        {
            bool isCritical = false;
            foreach (Update up in ups)
            {
                // Hidden, declined and deferred updates are ignored. A null Package or Severity
                // throws.
                if ((!up.Package.Hide) && (up.Status != UpdateStatus.DECLINED) && (up.Status != UpdateStatus.DEFERRED))
                {
                    if (SeverityType.CRITICAL == up.Package.Severity.Type)
                    {
                        isCritical = true;
                        break;
                    }
                }
            }
            return isCritical;
        }
        /// <summary>
        /// Reload updates from Arraylist to DB (to prevent data out of sync)
        /// </summary>
        /// <param name="updArr"></param>
        public void ReloadUpdates(Update[] updArr)
        {
            this.db.ReloadUpdates(updArr);
        }

        public void DeletePauseUpdates()
        {
            this.db.DeletePauseUpdates();
        }
        public bool PauseCurrentTask(bool bPause)
        {
            if (task == null)
            {
                return false;
            }
            else
            {
                LogUtil.Logger.Info("Pausing the current Task");
                // Returns false when there is no task. Otherwise the task's own Pause result is
                // returned.
                return task.Pause(bPause);
            }
        }
        #endregion
    }
}
