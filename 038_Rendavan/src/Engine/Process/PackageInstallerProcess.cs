/*
 * Runs the install phase of an update session. PreProcess copies the session's requested updates,
 * reorders them, records each as not installed and marks the rest pending. Start first flags
 * updates whose installer files are missing or fail their CRC, then marks deferred updates, then
 * installs the remaining ones one by one through a per-update installer. PostProcess re-detects
 * updates still in the pick-list state and returns install and deferred results to the session.
 * PreProcess must run first, because it sets the two database references and the update lists that
 * Start and its helpers use. A failed update cascades to its coreq and child trees through
 * UpdateChildPackages and CancelUpdateTree.
 */
using System;
using System.IO;
using System.Xml;
using System.Threading;
using System.Diagnostics;
using System.Collections;

using Rendavan.Gur;
using Rendavan.Util;
using Rendavan.Beans;
using Rendavan.Coreq;
using Rendavan.Sdk.Event;
using Rendavan.UNC_Authenticator;
using Rendavan.GenericPackageInstaller;
using Rendavan.Environment;
using Rendavan.UpdateHistory;

using Evritra.VantageService.Utilities;
using Rendavan.Egather;
using Telrevex.XmlPackageProcessor;
using Telrevex.Util;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;

namespace Rendavan.Engine.Process
{
    public class PackageInstallerProcess: AbstractProcess
    {
        private static readonly string RUN_ONCE = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\";
        /// <summary>
        /// Name of the value that CleanRegistry deletes from the machine Run key.
        /// </summary>
        private static readonly string CONTINUE_AFTER_REBOOT = "ContinueAfterReboot";
        private static readonly string RENDAVAN = "Rendavan.exe\"" + " CONTINUEINSTALL SHOWGUI";
        /// <summary>
        /// Percentage points added as a base to the reported progress. It grows in steps of 2:
        /// three in PreProcess, one in Start and one in InstallNewUpdates, so it is 10 before the
        /// first install.
        /// </summary>
        private int progressBeforeInstalling;
        
		/// <summary>
		/// Set by Cancel and read only at the top of each loop pass in InstallNewUpdates, so an
		/// installer that is already running finishes first.
		/// </summary>
		private bool CANCELED = false;
		/// <summary>
		/// Updates in install order, built by PreProcess. It stays null when the session had no
		/// request list.
		/// </summary>
		private ArrayList InstallUpdates;
		private ArrayList DeferredUpdates;
		/// <summary>
		/// Counts visible updates started and every update skipped because its status was already
		/// final. It drives progress and is the first index SaveStatus marks for after-reboot
		/// install.
		/// </summary>
		private int totalInstall = 0;
		private DataBase database;

		private UpateTaskListDataBase updatetasklistdatabase;

		/// <summary>
		/// Id of the visible update being installed, or empty for a hidden package. Reported
		/// through the progress event.
		/// </summary>
		private string currentUpdateName;
		private string groupProcessName = "InstallerGroup";
		private string ProcessName = "PackageInstallerProcess";
		private const bool FILE_DO_NOT_EXIST = false;
		
		/// <summary>
		/// The installer now running, read by the progress getter. It is cleared in the finally
		/// block after each update, so between installs its progress counts as 0.
		/// </summary>
		private GenericPackageInstaller.GenericPackageInstaller currentInstaller;
		/// <summary>
		/// Request-order array over the same Update objects as InstallUpdates. Status changes made
		/// during Start are therefore visible here when PostProcess builds the response.
		/// </summary>
		private Update[] tempUpds;
        public PackageInstallerProcess() : base()
        {
           
        }

		
		/// <summary>
		/// Builds a fresh event on every read. Example: 4 updates, totalInstall 2, installer at 50
		/// and base 10 give 50/4 = 12 plus (2-1)*80/4 = 20 plus 10, so the progress is 42.
		/// </summary>
		public override IEvent progress 
        {
            get 
            {
			    InstallProcessEvent ev = new InstallProcessEvent();
			    ev.CurrentDescriptionInstalling = this.currentUpdateName;
			    ev.CurrentUpdateInstalled = this.totalInstall;
			    // The total shown counts only non-hidden updates, while the percentage math below
			    // divides by the full list count.
			    ev.TotalUpdatesToInstall = this.CountUpdateToShow(this.InstallUpdates);
                ev.ProcessName = this.ProcessName;
                ev.GroupProcessName = this.groupProcessName;
                int installerProgress = (this.currentInstaller == null) ? 0 : this.currentInstaller.Progress;
			    if (this.InstallUpdates != null && this.InstallUpdates.Count > 0)
			    {
                    // Integer division spreads the current installer's 0..100 over the list, so
                    // each update adds at most 100/Count points.
                    int proUptd = installerProgress / this.InstallUpdates.Count;
                    // Updates already finished share 80 points. totalInstall minus one is used
                    // because the current update is already counted and is covered by proUptd.
                    int processuptd = (this.totalInstall == 0) ? 0 : ((int)(((this.totalInstall) - 1) * 80.0 / this.InstallUpdates.Count));
				    ev.Progress = processuptd + proUptd + this.progressBeforeInstalling;
			    }
			    else
			    {
				    ev.Progress = this.progressBeforeInstalling;
			    }
                // Written to the console on every read, so a polling caller prints one line per
                // poll.
                Console.WriteLine("+++++++++++++++++++++Progress: " + ev.Progress.ToString());
                return ev;
            }
        }

        public override string GroupProcessName
        {
            get { return this.groupProcessName; }
        }

        public override string processName
        {
            get { return this.ProcessName; }
        }

		/// <summary>
		/// Prepares the lists and database states that Start needs. The two database references are
		/// assigned only after the early return, so an empty request leaves them null.
		/// </summary>
		public override void PreProcess()
		{
            KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.CallingInstaller);
            
            // When UpdateRequest is null the null-conditional comparison is false, so a null list
            // does not return here and falls to the "No updates to install" branch.
            if (session.UpdateRequest?.Count <= 0)
                return;
            UpateTaskListDataBase.Instance.SetUpdateTaskStage(UpdateTaskStage.installing);	
			database = DataBase.Instance;
			updatetasklistdatabase = UpateTaskListDataBase.Instance;
			progressBeforeInstalling = progressBeforeInstalling + 2;
			if (session.UpdateRequest != null)
			{
				InstallUpdates = new ArrayList(session.UpdateRequest);
				// Snapshot in the session's original order, taken before reordering. PostProcess
				// uses this order for the response.
				this.tempUpds = this.InstallUpdates.ToArray(typeof(Update)) as Update[];

				// First ordering pass; OrderPackage then moves a critical update relative to a
				// forced or shutdown reboot package.
				OrderOfInstallProcessor orderOfInstallProcessor = new OrderOfInstallProcessor();
				var orderUpds = orderOfInstallProcessor.ProcessUpdates(this.InstallUpdates.ToArray(typeof(Update)) as Update[]);
				OrderPackage(ref orderUpds);

				InstallUpdates = new ArrayList(orderUpds);
				UpdateHistoryManager ihm = new UpdateHistoryManager();
				foreach (Update upd in InstallUpdates)
				{
					// Every update gets a NotInstalled history entry before any install. Later
					// steps overwrite it with success, failure or cancel.
					ihm.SaveUpdateHistory(upd, "NotInstalled", "");
				}

				LogUtil.Logger.Info("Update status in tempUpds as below:");
				foreach (Update upd in this.tempUpds)
				{
					LogUtil.Logger.Error(string.Format("status of {0} is {1}", upd.Id, upd.Status.ToString()));
				}

				LogUtil.Logger.Info("Update status in InstallUpdates as below:");
				foreach (Update upd in this.InstallUpdates)
				{
					LogUtil.Logger.Info(string.Format("status of {0} is {1}", upd.Id, upd.Status.ToString()));
				}
			}
			else
			{
				LogUtil.Logger.Info("No updates to install");
			}
			progressBeforeInstalling = progressBeforeInstalling + 2;
			if (session.DeferredUpdates != null)
			{
				DeferredUpdates = new ArrayList(session.DeferredUpdates);
			}
			else
			{
                LogUtil.Logger.Info("No updates to defer");				
			}
			// Needs database and updatetasklistdatabase set above, otherwise its guard skips all
			// work.
			ChangePendingStatus();
			progressBeforeInstalling = progressBeforeInstalling + 2;
		}

		/// <summary>
		/// Finishes updates still at PICK_LIST by running detection without installing. It then
		/// sets session.UpdateResponse to the request-order updates followed by any deferred ones.
		/// </summary>
		public override void PostProcess()
		{
			ArrayList updateResult = new ArrayList();
			if (this.tempUpds != null && this.tempUpds.Length > 0)
			{
				foreach (Update upd in this.tempUpds)
				{
					LogUtil.Logger.Info(string.Format("status of {0} is {1}", upd.Id, upd.Status.ToString()));
					UpdateHistoryManager ihm = new UpdateHistoryManager();
					// Only pick-list updates are re-evaluated here; every other status set during
					// Start is passed through unchanged.
					if (upd.Status == UpdateStatus.PICK_LIST)
					{
						GUR2 gur = GUR2.CreateGur(upd);

						string updHardwareId = String.Empty;
						// On success the hardware id detection filled in is stored only for driver
						// packages.
						if (gur.EvaluateDetectInstall(ref updHardwareId, false, true))
						{
							upd.Status = UpdateStatus.INSTALL_SUCCESSFUL;
							upd.InstallDate = DateTime.Now.Ticks;
							if (upd.Package?.PackageType?.Type == PackageType.Driver)
							{
								upd.HardwareId = updHardwareId;
								database.ChangeHardwareId(upd, false);
							}

							database.ChangeStatus(upd, UpdateStatus.INSTALL_SUCCESSFUL);
							database.ChangeInstallDate(upd, false);
							ihm.SaveUpdateHistory(upd, "InstallSuccess", "");
							// Files named by the update's descriptors are kept; CleanFolder
							// removes everything else in the update's repository folder.
							ArrayList myFilesList = new ArrayList();
							this.FillArrayList(myFilesList, upd);
							// A critical update that succeeds is removed from the critical-updates
							// XML list.
							if (upd.Package.Severity.Type == SeverityType.Critical)
							{
								UpdateXML(upd.Title);
							}							
							LogUtil.Logger.Info(string.Format("upd {0} was installed successfully", upd.Title));
							this.CleanFolder(upd.LocalPath, myFilesList);

							// Zeros are cached as duration and return code, since no installer ran
							// for this update.
							updatetasklistdatabase.CacheMetricData(upd.Package.Id, "0", "0", "false", "");							
							updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.installed);									
						}
						else
						{
							updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.installfailed);
							upd.Status = UpdateStatus.INSTALL_FAILED;
							ihm.SaveUpdateHistory(upd, "InstallFailed", "");
							// Lets a failed update cascade to its coreq and child trees.
							this.UpdateChildPackages(upd);
						}
					}
				}
				updateResult.AddRange(this.tempUpds);
			}

			if (this.DeferredUpdates != null)
			{
				updateResult.AddRange(this.DeferredUpdates);
			}
            // When the environment check passes, the whole update history is also exported to WMI.
            if (Telrevex.Util.EnvironmentUtilities.IsVantageLEInstalled())
               new UpdateHistoryManager().ExportUpdateHistoryToWmi(); 
            session.UpdateResponse = updateResult;
		}

		/// <summary>
		/// Download failures are marked first, so ChangeDeferredStatus skips them and
		/// InstallNewUpdates treats them as already finished.
		/// </summary>
		public override void Start()
		{
			progressBeforeInstalling = progressBeforeInstalling + 2;			
			ChangeDownloadFailedUpdates(InstallUpdates);
			ChangeDownloadFailedUpdates(DeferredUpdates);			
			if (DeferredUpdates != null)
			{
				ChangeDeferredStatus();
			}
			if (InstallUpdates != null)
			{
				InstallNewUpdates();
			}
		}

		/// <summary>
		/// Scans from the end, so svpos and rbtpos end as the lowest index of a critical update and
		/// of a forced or shutdown reboot package, each 0 if none is found. The first critical
		/// update is moved to just before that reboot package, or to the end when rbtpos is 0.
		/// Example: [A, B critical, C, D reboot, E] becomes [A, C, B, D, E].
		/// </summary>
		private void OrderPackage(ref Update[] upds)
		{
			try
			{
				int svpos = 0;
				int rbtpos = 0;
				bool bsvupfound = false;
                // Built fully before being assigned back, so any exception caught below leaves the
                // caller's array unchanged.
                Update[] tmpupds = new Update[upds.Length];

                for (int i = upds.Length - 1; i >= 0; i--)
				{
					if ((SeverityType.SeverityTypeCritical == upds[i].Package.Severity.Type))
					{
						svpos = i;
						bsvupfound = true;
					}

					if (upds[i].Package.Reboot.Type == RebootType.Forced || upds[i].Package.Reboot.Type == RebootType.Shutdown)
					{
						rbtpos = i;
					}

				}

				// No move is needed if the critical update already sits right before the reboot
				// package, is already last, or does not exist.
				if ((rbtpos == svpos + 1) || (svpos == upds.Length - 1) || !bsvupfound)
				{
					return;
				}

				if (svpos.Equals(0))
				{
					if (rbtpos.Equals(0))
					{
						// Critical update first and no later reboot package: rotate left, so [X,
						// Y, Z] becomes [Y, Z, X].
						Array.Copy(upds, 1, tmpupds, 0, upds.Length - 1);
						tmpupds[upds.Length - 1] = upds[0];
					}
					else
					{
						// Critical update first with a reboot package at rbtpos: shift the items
						// between them left. Example: [X, Y, R, Z] with rbtpos 2 becomes [Y, X, R,
						// Z].
						Array.Copy(upds, 1, tmpupds, 0, rbtpos - 1);
						Array.Copy(upds, rbtpos, tmpupds, rbtpos, upds.Length - rbtpos);
						tmpupds[rbtpos - 1] = upds[0];
					}
				}
				else
				{
					if ((rbtpos == 0))
					{
						// No reboot package past index 0: the critical update goes last. Example:
						// [A, B, C] with B critical becomes [A, C, B].
						Array.Copy(upds, 0, tmpupds, 0, svpos);
						Array.Copy(upds, svpos + 1, tmpupds, svpos, upds.Length - svpos - 1);
						tmpupds[upds.Length - 1] = upds[svpos];
					}
					else
					{
						// Keeps the prefix and shifts the items between the two positions left. It
						// copies the reboot package and the rest in place, then puts the critical
						// update in the freed slot before the reboot package.
						Array.Copy(upds, 0, tmpupds, 0, svpos);
						Array.Copy(upds, svpos + 1, tmpupds, svpos, rbtpos - svpos - 1);
						Array.Copy(upds, rbtpos, tmpupds, rbtpos, upds.Length - rbtpos);
						tmpupds[rbtpos - 1] = upds[svpos];
					}
				}
                                                
                upds = tmpupds;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Marks an update DOWNLOAD_FAILED if an installer file has a bad CRC, is missing but
		/// recorded as CRC-failed, or is simply missing. Preload updates are not checked. It
		/// accepts a null list and uses database, so it must follow PreProcess.
		/// </summary>
		private void ChangeDownloadFailedUpdates(ArrayList list)
		{			
			if (list != null)
			{
				// Declared outside the loops, but read only in the same pass that assigned it,
				// because bUpdFailed is set alongside it.
				string updDescription = string.Empty;
				foreach (Update upd in list)
				{
					if (upd.RepositoryType != RepositoryTypes.PRELOAD)
					{						
						foreach (FileToDownloadBean installerFile in upd.GetInstallerFiles())
						{
							bool bUpdFailed = false;
							if (File.Exists(installerFile.LocalPath))
							{								
								if (!StringUtil.CheckFileCRC(installerFile.LocalPath, installerFile.CRC))
								{
									this.SendMetricsExeCrcFailed(installerFile, upd);		
									updDescription = "InsatllerFileCrcNotMatch";
									bUpdFailed = true;
								}
							}
							else
							{
								if (EnvironmentUtilities.IsCrcFailedFile(installerFile.LocalPath))
								{
									this.SendMetricsExeCrcFailed(installerFile, upd);									
									updDescription = "InsatllerFileCrcNotMatch";
									bUpdFailed = true;
								}
								else
								{
									updDescription = "InstallerFileNotExist";
									bUpdFailed = true;
								}								
							}
							if (bUpdFailed)
							{
								upd.Status = UpdateStatus.DOWNLOAD_FAILED;
								upd.InstallDate = DateTime.Now.Ticks;								
								database.ChangeStatus(upd, UpdateStatus.DOWNLOAD_FAILED);
								database.ChangeInstallDate(upd, false);
								new UpdateHistoryManager().SaveUpdateHistory(upd, "DownloadFailed", updDescription);
								// Only a plain missing file gets the downloadfailed task status,
								// and only when the environment supports it. CRC cases always get
								// installfailed.
								if (updDescription.Equals("InstallerFileNotExist") && EnvironmentManager.Instance.IsDownloadFailedStatusSupported)
								{
									updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.downloadfailed);
								}
								else
								{
									updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.installfailed);
								}
								LogUtil.Logger.Info(string.Format("The update {0} download failed, the file {1} does not exist or the file's CRC is incorrect..", upd.Title, upd.LocalPath));
								this.UpdateChildPackages(upd);
								// One bad file is enough, so the update's remaining installer
								// files are not checked.
								break;
							}
						}
					}					
				}
			}
		}
		
		/// <summary>
		/// Reports a CRC mismatch metric with the expected CRC and the computed one
		/// EnvironmentUtilities recorded for the file path.
		/// </summary>
		private void SendMetricsExeCrcFailed(FileToDownloadBean bean, Update update)
		{
			string failedComputedCrc = EnvironmentUtilities.GetFailedComputedCrc(bean.LocalPath);
			string desc = "Compared EXE CRC " + bean.CRC + " with " + failedComputedCrc + " and they do not match.";
            MetricCollectionSub.NotValidatedCRC("Success", "EXE CRC's do not match" ,
                                                 bean.CRC, failedComputedCrc, update.Title, desc, Rendavan.Util.MetricEventFactory.Constants.TaskName.InstallUpdate.ToString());

		}

        public override void Cancel()
        {
            this.CANCELED = true;
        }

        /// <summary>
        /// Marks every update from index totalInstall to the end as INSTALL_AFTER_REBOOT in the
        /// database. Example: with five updates and totalInstall at 2, indices 2 to 4 are marked.
        /// </summary>
        private void SaveStatus()
		{
			LogUtil.Logger.Info("Saving status of the updates for the reboot");
			DataBase _db = DataBase.Instance;			
			Update upd;			
			for (int i = totalInstall; i < InstallUpdates.Count; i++)
			{
				upd = (Update)InstallUpdates[i];
				database.ChangeStatus(upd, UpdateStatus.INSTALL_AFTER_REBOOT);
			}			
		}

        /// <summary>
        /// Sets the working directory to the install folder. On Windows 8, when the file is not
        /// already there, it copies ShowDesktop.scf into the common Startup folder and ignores copy
        /// failures.
        /// </summary>
        private void WriteInRegistry()
        {
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;

            LogUtil.Logger.Info("Writing in the registry the key necessary for start ContinueAfterReboot module");

            if (Tools.IsWin8())
            {
                string strFullFileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), String.Concat("Microsoft\\Windows\\Start Menu\\Programs\\Startup", "\\",
                    "ShowDesktop.scf"));

                if (!File.Exists(strFullFileName))
                {
                    try
                    {
                        DiskUtilities.CopyFile(String.Concat(EnvironmentManager.InstallDirectory, "\\", "ShowDesktop.scf"), strFullFileName, false);
                    }
                    catch (Exception e)
                    {
                    }
                }                
            }
        }

        /// <summary>
        /// Deletes the ContinueAfterReboot value from the machine Run key and removes the Startup
        /// folder copy of ShowDesktop.scf. Every failure and cancel path calls it.
        /// </summary>
        private void CleanRegistry()
        {
            string strFullFileName = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), String.Concat("Microsoft\\Windows\\Start Menu\\Programs\\Startup", "\\",
                    "ShowDesktop.scf"));
            System.Environment.CurrentDirectory = EnvironmentManager.InstallDirectory;

            LogUtil.Logger.Info("Cleaning the registry");

            RegistryUtilities.DeleteRegName(RegistryUtilities.REGUTIL_KEYS.USERMACHINE, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\", CONTINUE_AFTER_REBOOT, false);
            
            if (File.Exists(strFullFileName))
            {
                try
                {
                    DiskUtilities.DeleteFileLongPath(strFullFileName);
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Uses the in-memory status of each update. INSTALL_FAILED items are recorded and their
        /// dependent tree cancelled. Items not declined, deferred, cancelled or installed are set
        /// INSTALL_PENDING in the databases only, so their in-memory status is unchanged.
        /// </summary>
        public void ChangePendingStatus()
        {
            if (InstallUpdates != null && database != null && updatetasklistdatabase != null)
            {
                foreach (Update upd in InstallUpdates)
                {
                    if (upd.Status == UpdateStatus.INSTALL_FAILED)
                    {                        
                        database.ChangeStatus(upd, UpdateStatus.INSTALL_FAILED);
                        upd.InstallDate = DateTime.Now.Ticks;
                        database.ChangeInstallDate(upd, false);
                        new UpdateHistoryManager().SaveUpdateHistory(upd, "InstallFailed", "");
                        updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.installfailed);
                        // Walks the coreq tree when the update has a coreq list, otherwise its
                        // child tree.
                        this.CancelUpdateTree(upd, upd.Detector.CoreqUpdates != null);
                    }
                    else
                    {
                        if (upd.Status != UpdateStatus.DECLINED && upd.Status != UpdateStatus.DEFERRED && upd.Status != UpdateStatus.CANCELED && upd.Status != UpdateStatus.INSTALL_SUCCESSFUL)
                        {                            
                            database.ChangeStatus(upd, UpdateStatus.INSTALL_PENDING);
                            updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.pendinginstall);
                        }
                    }
                }
            }
        }
		
		/// <summary>
		/// Gives DEFERRED status and a deferred date to deferred updates that did not fail
		/// download, as long as no update in their coreq chain failed. Those with a failed coreq
		/// keep their status.
		/// </summary>
		private void ChangeDeferredStatus()
		{			
			foreach (Update upd in DeferredUpdates)
			{
				if (upd != null && upd.Status != UpdateStatus.DOWNLOAD_FAILED)
				{
                    if ((upd.Detector == null) || !CoreqInstallFailed(upd.Detector.CoreqUpdates))
                    {                        
                        database.ChangeStatus(upd, UpdateStatus.DEFERRED);
                        upd.DeferredDate = DateTime.Now.Ticks;
                        upd.Status = UpdateStatus.DEFERRED;
                    }
				}
			}			
		}

        /// <summary>
        /// Depth-first search that returns true as soon as any update in the coreq tree is
        /// DOWNLOAD_FAILED, INSTALL_FAILED or CANCELED. A null array gives false. Example: [A]
        /// where A succeeded but its coreq B is CANCELED gives true.
        /// </summary>
        private bool CoreqInstallFailed(Update[] up)
        {
            bool fail = false;
            if (up != null)
            {
                foreach (Update upd in up)
                {
                    if ((upd.Status == UpdateStatus.DOWNLOAD_FAILED) || (upd.Status == UpdateStatus.INSTALL_FAILED) || (upd.Status == UpdateStatus.CANCELED))
                    {
                        return true;
                    }
                    else
                    {
                        if (upd.Detector.CoreqUpdates != null)
                        {
                            fail = CoreqInstallFailed(upd.Detector.CoreqUpdates);
                            if (fail)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return fail;
        }
        // error in CheckToDelayFromResume will not stop install process
        private void CheckToDelayFromResume()
        {
            try
            {
                if (EnvironmentManager.Instance.IsSystemResume && EnvironmentManager.Instance.IsSuspendWhenInstall)
                {                    
                    LogUtil.Logger.Info("CheckToDelayFromResume: to sleep");
                    TimeSpan elapsedTimeSpan = DateTime.Now.Subtract(EnvironmentManager.Instance.ResumeDateTime);
                    LogUtil.Logger.Info("CheckToDelayFromResume:elapsedTimeSpan.TotalSeconds:"+elapsedTimeSpan.TotalSeconds.ToString());
                    if (elapsedTimeSpan.TotalSeconds < 120)
                    {                        
                        Thread.Sleep((int)(120 - elapsedTimeSpan.TotalSeconds) * 1000);                        
                    }                    
                    LogUtil.Logger.Info("CheckToDelayFromResume: end sleep");                    
                    EnvironmentManager.Instance.IsSystemResume = false;
                    EnvironmentManager.Instance.IsSuspendWhenInstall = false;
                }
            }
            catch (Exception e) {
                LogUtil.Logger.Error("Exception in CheckToDelayFromResume:"+e.Message.ToString());
            }
        }

		/// <summary>
		/// Installs InstallUpdates in order and records each outcome in the database, the task
		/// list, metrics and history. Exceptions from one update are caught, so the loop goes on,
		/// except when a forced or shutdown package ends it or a cancel request stops it.
		/// </summary>
		private void InstallNewUpdates()
		{
			bool exception = false;
			totalInstall = 0;
			this.progressBeforeInstalling = this.progressBeforeInstalling + 2;
            UpdateHistoryManager ihm = new UpdateHistoryManager();
            LogUtil.Logger.Info("SetEnvironmentVariableTMP start...");
            // Called once before the loop, not for each update.
            Utilities.SetEnvironmentVariableTMP(true);
            LogUtil.Logger.Info("SetEnvironmentVariableTMP end...");
			for (int i = 0; i < InstallUpdates.Count; i++)
			{
				exception = false;
				// Checked again after each installer runs, because a suspend may fall inside an
				// install.
				CheckToDelayFromResume();

                Update update = (Update)InstallUpdates[i];
                KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);

				if (update != null)
				{
					// Loads the detector first, so the coreq and child lists used by the cascade
					// and the coreq check are available.
					update.LoadUpdateDetector(true);
					// Updates already failed, cancelled or installed are skipped. They are still
					// counted and shown at 100%, and their failure is cascaded.
					if (update.Status == UpdateStatus.DOWNLOAD_FAILED || update.Status == UpdateStatus.INSTALL_FAILED || update.Status == UpdateStatus.CANCELED || update.Status == UpdateStatus.INSTALL_SUCCESSFUL)
					{
						currentInstaller = GenericPackageInstallerFactory.GetInstaller(update);
						currentInstaller.Progress = 100;
						totalInstall++;
						UpdateChildPackages(update);
						continue;
					}
				}
				// Marks the current update and all after it as failed in the database, cancelled
				// in the task list and NotInstalled in history. It then ends the whole run.
				if (CANCELED)
				{
					LogUtil.Logger.Info("Canceling the intallation process ...");
					for (; i < InstallUpdates.Count; i++)
					{
						Update upd = InstallUpdates[i] as Update;
                        KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);

                        if (upd != null)
						{
							upd.InstallDate = DateTime.Now.Ticks;							
							database.ChangeStatus(upd, UpdateStatus.INSTALL_FAILED);
							database.ChangeInstallDate(upd, false);
							updatetasklistdatabase.CacheMetricData(upd.Package.Id, "0", "0", "false", "");							
							updatetasklistdatabase.ChangeUpdateTaskStatus(upd.Package.Id, UpdateTaskStatus.canceled);
							ihm.SaveUpdateHistory(upd, "NotInstalled", "");
						}
					}					
					EgatherManager.InvalidateEgather();
					return;
				}

				Update upd1 = (Update)InstallUpdates[i];
                KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);

                // Hidden packages neither advance the visible count nor show a name.
                if (!upd1.Package.Hide)
				{
					totalInstall++;
					currentUpdateName = upd1.Id;
				}
				else
				{
					currentUpdateName = "";
				}
				upd1.InstallDate = DateTime.Now.Ticks;
                GenericPackageInstaller.GenericPackageInstaller installerToUse = GenericPackageInstallerFactory.GetInstaller(upd1);
                this.currentInstaller = installerToUse;
				bool reboot = false;
				if (upd1.Package.Reboot != null)
				{
					if (upd1.Package.Reboot.Type == RebootType.Forced || upd1.Package.Reboot.Type == RebootType.Shutdown)
					{
						reboot = true;
						// Before a forced or shutdown package runs while more updates remain, the
						// remaining ones are marked for after-reboot install and the startup file
						// is placed.
						if (totalInstall < InstallUpdates.Count)
						{
							LogUtil.Logger.Info(String.Format("{0}", string.Format("The package has reboot type forced or shutdown", "")));
							SaveStatus();
							WriteInRegistry();
						}
					}
				}
				// The previous working directory, restored in the finally block and before cleanup
				// on success.
				string cDirectory = System.Environment.CurrentDirectory;
				try
				{
					// Preload updates run from their server URL; others run from their local
					// download folder.
					if (upd1.RepositoryType == RepositoryTypes.PRELOAD)
					{
						System.Environment.CurrentDirectory = upd1.ServerURL;
					}
					else
					{
						System.Environment.CurrentDirectory = upd1.LocalPath;
					}
					// If an update in the coreq chain already failed, the installer is not run and
					// the update is marked failed. The continue still runs the finally block.
					if (upd1.Detector.CoreqUpdates != null && CoreqInstallFailed(upd1.Detector.CoreqUpdates))
                    {                     
						this.CleanRegistry();
						database.ChangeStatus(upd1, UpdateStatus.INSTALL_FAILED);
						database.ChangeInstallDate(upd1, false);
						updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.installfailed);
						ihm.SaveUpdateHistory(upd1, "InstallFailed", "");
						LogUtil.Logger.Info(string.Format("Because coreq update installation failed, Update {0} installation failed", upd1.Title));
						continue;
					}

					// Reset for each update, so a reboot request from an earlier installer does
					// not carry over.
					ExitWindows.BNeedReboot = false;
					ArrayList myFilesList = new ArrayList();
					this.FillArrayList(myFilesList, upd1);
					bool cancel = false;
					database.ChangeInstallDate(upd1, false);
					updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.installing);
					int ret = 0;
					// These shared fields are reset before each run and are read by the installer
					// and the failure path; the finally block clears them again.
					EnvironmentManager.Instance.IsInstallerExecuted = false;
					EnvironmentManager.Instance.InstallerName = string.Empty;
					EnvironmentManager.Instance.InstallResultDesc = string.Empty;
					if (upd1.GetInstallCommands != null && !String.IsNullOrEmpty(upd1.GetInstallCommands.InstallCommand))
					{
						EnvironmentManager.Instance.InstallerName = upd1.GetInstallCommands.InstallCommand;
					}
					DateTime installTime = DateTime.Now;
					LogUtil.Logger.Info(string.Format("Package {0} - InstallTime: {1}", currentUpdateName, installTime));
					UpateTaskListDataBase.Instance.SetInstallTimeInXml(installTime);
					UpateTaskListDataBase.Instance.SetInstallTimeInRegistry(installTime);

					Stopwatch stopwatch = new Stopwatch();
					stopwatch.Start();

					// The installer's return code comes back through ret; the bool result is
					// whether the installer itself reported success.
					bool installedResult = installerToUse.InstallUpdate(ref ret);					

					stopwatch.Stop();

                    KeyProcessLogger.Instance.SetCurrentInstallingPackageReturnCode(ret.ToString());  

				    CheckToDelayFromResume();

					LogUtil.Logger.Info(string.Format("Update {0} installedResult: {1} returncode: {2} before detect install", upd1.Title, installedResult, ret));

					bool failed = false;
					if (!installedResult)
					{
						// RCcancel lists package-specific return codes that mean the user
						// cancelled. A match sets cancel.
						if (upd1.GetInstallCommands.RCcancel != "")
						{
							foreach (long rc in StringUtilities.ExtractDataFromRCString(upd1.GetInstallCommands.RCcancel))
							{
								if (rc == ret) { 
								    cancel = true;
								    break;
							    }
							}
						}

						// Single | evaluates MatchCancelCondition every time; the outcome is the
						// same as with ||.
						if (MatchCancelCondition(ret, upd1) | cancel)
						{
							KeyProcessLogger.Instance.LogFailInfo("return code match cancel condition，update was cancelled", ret.ToString());
							string uapVersion = string.Empty;
							uapVersion = EnvironmentManager.CurrentUapVersion;
							bool isUAPRCICValid = false;
							if (!String.IsNullOrEmpty(uapVersion))
							{
								// Commas are replaced with dots before parsing. A malformed
								// version throws, the generic catch below handles it, and the
								// update ends with the installfailed task status.
								Version verUapVersion = Version.Parse(uapVersion.Replace(",", "."));
								Version verBaiyingMenu = Version.Parse("10.2209.2.0");
								if (verUapVersion >= verBaiyingMenu)
								{
									isUAPRCICValid = true;
								}
								else
								{
									LogUtil.Logger.Info(string.Format("This UWP Version is not compatible with return cancel code. Version: {0}", verUapVersion));
								}
							}
							else if (EnvironmentUtilities.IsBaiyingInstalled() || EnvironmentManager.Instance.IsControlledByLDM())
							{
								isUAPRCICValid = true;
							}

							// A cancel code is honoured only in an environment that passed the
							// checks above. Otherwise the update is treated as failed.
							if (isUAPRCICValid)
							{                            
								string old_biosVersion = upd1.GetDetectVersion();
								string new_biosVersion = string.Concat(string.Empty == old_biosVersion ? "none" : old_biosVersion, ",", upd1.Package.Version);							
								ExitWindows.BNeedReboot = false;
								this.CleanRegistry();
								this.database.ChangeStatus(upd1, UpdateStatus.CANCELED);
								this.database.ChangeInstallDate(upd1, false);
								this.updatetasklistdatabase.CacheMetricData(upd1.Package.Id, stopwatch.Elapsed.TotalSeconds.ToString(), ret.ToString(), "true", "");
								this.updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.canceled);
								ihm.SaveUpdateHistory(upd1, "Canceled", "failure(rcCancel=" + ret.ToString() + ")");
								LogUtil.Logger.Info(string.Format("Update {0} installation canceled", upd1.Title));
								this.UpdateChildPackages(upd1);
								continue;
							}
							// Cancel code matched but not honoured, so the failure path handles
							// this update.
							failed = true;
						}
					}

					if (!failed)
					{
						// Reboot-requiring packages are not detected now. They get the
						// pendingdetectinstall task status when real results are supported, or
						// installed or installfailed from the installer result otherwise.
						if (upd1.Package.Reboot != null && (upd1.Package.Reboot.Type == RebootType.Forced || upd1.Package.Reboot.Type == RebootType.Shutdown || upd1.Package.Reboot.Type == RebootType.DelayedForced))
						{
							if (upd1.Package.Reboot.Type == RebootType.Forced && !installedResult)
							{
								database.ChangeStatus(upd1, UpdateStatus.INSTALL_FAILED);
							}
							updatetasklistdatabase.CacheMetricData(upd1.Package.Id, stopwatch.Elapsed.TotalSeconds.ToString(), ret.ToString(), "true", "");
							if (EnvironmentManager.Instance.IsShowRealResultSupported)
							{
								updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.pendingdetectinstall);
							}
							else
							{
								updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, installedResult ? UpdateTaskStatus.installed : UpdateTaskStatus.installfailed);
								KeyProcessLogger.Instance.LogFailInfo("install failed", ret.ToString());
							}
							LogUtil.Logger.Info(string.Format("Update {0} reboot type: {1} change status to pendingDetectInstall", upd1.Title, upd1.Package.Reboot.Type));
							// A forced or shutdown package that succeeded, or any such package
							// when real results are supported, ends the loop. Later updates were
							// marked for after-reboot install.
							if ((upd1.Package.Reboot.Type == RebootType.Forced || upd1.Package.Reboot.Type == RebootType.Shutdown)
								&& (EnvironmentManager.Instance.IsShowRealResultSupported || installedResult))
							{
								break;
							}
						}
						else
						{
							bool finalResult = false;
							// For driver packages whose title contains "WAN " the installer result
							// is final. All others are re-detected after install.
							if (upd1.Title.Contains("WAN ") && upd1.Package.PackageType.Type == PackageType.Driver)
							{
								LogUtil.Logger.Info(string.Format("Update {0} is WWAN driver package, rc is {1}", upd1.Title, installedResult));
								finalResult = installedResult;
							}
							else
							{
								LogUtil.Logger.Info(string.Format("Update {0} detect install preparation begin", upd1.Title));
								// Cleared before detection, so the detector reads fresh data
								// rather than values cached before the install.
								EgatherManager.InvalidateEgather();
								GUR2 gur = GUR2.CreateGurAfterInstall(upd1);
								gur.SetXmlDescriptor(upd1);
								gur.IsAfterInstall = true;
								LogUtil.Logger.Info(string.Format("Update {0} detect install preparation end", upd1.Title));
								string updHardwareId = string.Empty;
								// Detection runs quiet only for packages marked NoReboot.
								bool quiet = upd1.Package.Reboot != null && upd1.Package.Reboot.Type == RebootType.NoReboot;
								finalResult = gur.DetectInstall(ref updHardwareId, quiet);
								if (finalResult)
								{
									if (upd1.Package?.PackageType?.Type == PackageType.Driver)
									{
										upd1.HardwareId = updHardwareId;
										database.ChangeHardwareId(upd1, false);
									}
								}
								LogUtil.Logger.Info(string.Format("Update {0} installedResult: {1} after detect install", upd1.Title, finalResult));
							}

							if (finalResult)
							{
								updatetasklistdatabase.CacheMetricData(upd1.Package.Id, stopwatch.Elapsed.TotalSeconds.ToString(), ret.ToString(), "true", "");
								updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.installed, reboot);
								database.ChangeStatus(upd1, UpdateStatus.INSTALL_SUCCESSFUL);
								if (SeverityType.Critical == upd1.Package.Severity.Type)
								{
									UpdateXML(upd1.Title);
								}
								LogUtil.Logger.Info(string.Format("Update {0} was installed successfully", upd1.Title));
								// The working directory is restored before cleanup, reconnecting
								// first if it is a network path that is not reachable.
								if (cDirectory.StartsWith("\\") && !Directory.Exists(cDirectory))
								{
									IUncAuthenticator unc = new RendavanUNCAuthenticator();
									unc.Connect(cDirectory);
								}
								System.Environment.CurrentDirectory = cDirectory;
								this.CleanFolder(upd1.LocalPath, myFilesList);
								ihm.SaveUpdateHistory(upd1, "InstallSuccess", "");
							}
							else
							{
								// A package with a Delayed reboot type whose installer succeeded
								// but whose detection failed is left pending detection, instead of
								// failed, when real results are supported.
								if (installedResult && (upd1.Package.Reboot.Type == RebootType.Delayed) && EnvironmentManager.Instance.IsShowRealResultSupported)
								{
									LogUtil.Logger.Info("reboot type 3 package detect install failed, show real result supported");
									updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.pendingdetectinstall);
								}
								else
								{
									failed = true;
								}
							}
						}
					}

					if (failed)
					{
						string dbProbeResult = string.Empty;
						// For a return code of Int32.MinValue, the description left in
						// EnvironmentManager is cached with the metric.
						if (ret == Int32.MinValue)
						{
							dbProbeResult = EnvironmentManager.Instance.InstallResultDesc;
						}
						EnvironmentManager.Instance.IsInstallerExecuted = false;
						EnvironmentManager.Instance.InstallResultDesc = string.Empty;
						ExitWindows.BNeedReboot = false;
						this.CleanRegistry();
						database.ChangeStatus(upd1, UpdateStatus.INSTALL_FAILED);
						database.ChangeInstallDate(upd1, false);
						updatetasklistdatabase.CacheMetricData(upd1.Package.Id, stopwatch.Elapsed.TotalSeconds.ToString(), ret.ToString(), "true", dbProbeResult);
						updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.installfailed);
						ihm.SaveUpdateHistory(upd1, "InstallFailed", "");
						LogUtil.Logger.Info(string.Format("Update {0} installation failed", upd1.Title));
						this.UpdateChildPackages(upd1);
					}
				}
				catch (FileNotFoundException fe)
				{
					exception = true;
                    LogUtil.Logger.Error(String.Format("{0}", string.Format("File not found", "")));
				}
				catch (Exception e)
				{
					exception = true;
                    LogUtil.Logger.Error(String.Format("{0}", e.Message.ToString()));
				}
				finally
				{
					// Runs even after continue or break. It shows 100% for this update, clears
					// currentInstaller so progress reads 0, and restores the working directory.
					installerToUse.Progress = 100;
					EnvironmentManager.Instance.IsInstallerExecuted = false;
					EnvironmentManager.Instance.InstallResultDesc = string.Empty;
					EgatherManager.InvalidateEgather();
					currentInstaller = null;
					if (cDirectory.StartsWith("\\") && !Directory.Exists(cDirectory))
					{
						IUncAuthenticator unc = new RendavanUNCAuthenticator();
                        unc.Connect(cDirectory);
					}
					System.Environment.CurrentDirectory = cDirectory;
				}
				if (exception)
				{
					updatetasklistdatabase.ChangeUpdateTaskStatus(upd1.Package.Id, UpdateTaskStatus.installfailed);
				}
			}
		}

		/// <summary>
		/// When the update or its coreq chain failed, cancels the pending child tree, then the
		/// pending coreq tree. It then re-runs ChangePendingStatus so failed items cascade again.
		/// </summary>
		public void UpdateChildPackages(Update update)
		{
			if (IsFailed(update))
			{
				CancelUpdateTree(update, false, null);
				CancelUpdateTree(update, true, null);
				ChangePendingStatus();						
			}				
		}

		/// <summary>
		/// Always overwrites the install date. It logs which original update caused this one to
		/// fail.
		/// </summary>
		public void CancelUpdate(Update update, Update originalUpdate)
		{
			UpdateHistoryManager ihm = new UpdateHistoryManager();
			CleanRegistry();
			update.InstallDate = DateTime.Now.Ticks;
			if (database != null && updatetasklistdatabase != null)
			{
                database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
                database.ChangeInstallDate(update, false);
                updatetasklistdatabase.ChangeUpdateTaskStatus(update.Package.Id, UpdateTaskStatus.installfailed);
                ihm.SaveUpdateHistory(update, "InstallFailed", "");
                LogUtil.Logger.Info(string.Format("Because coreq update installation failed {0}, Update {1} installation failed", originalUpdate.Title, update.Title));                    							
			}
		}

        /// <summary>
        /// Keeps an existing install date and stamps the current time only when the date is 0.
        /// </summary>
        public void CancelUpdate(Update update)
        {
            UpdateHistoryManager ihm = new UpdateHistoryManager();
            CleanRegistry();
            if (update.InstallDate == 0)
            {
                update.InstallDate = DateTime.Now.Ticks;
            }
			if (database != null && updatetasklistdatabase != null)
			{
				database.ChangeStatus(update, UpdateStatus.INSTALL_FAILED);
				database.ChangeInstallDate(update, false);				
                ihm.SaveUpdateHistory(update, "InstallFailed", "");
                updatetasklistdatabase.ChangeUpdateTaskStatus(update.Package.Id, UpdateTaskStatus.installfailed);
				LogUtil.Logger.Info(string.Format("Update installation failed {0}, change status and install date in database", update.Title));				
			}
        }

        /// <summary>
        /// Wraps the update in a one-element array, so its own status counts as well as its coreq
        /// tree. It is true only when that tree failed and the update has children or a coreq list;
        /// otherwise each coreq is checked in turn.
        /// </summary>
        public bool IsFailed(Update update)
        {
            ArrayList myUpdates = new ArrayList();
            myUpdates.Add(update);
            bool fail = CoreqInstallFailed(myUpdates.ToArray(typeof(Update)) as Update[]) && ((update.Detector.ChildUpdates.Length != 0) ||
                (update.Detector.CoreqUpdates != null));
            if (update.Detector.CoreqUpdates != null && !fail)
            {
                if (update.Detector.CoreqUpdates.Length != 0)
                {
                    foreach (Update upd in update.Detector.CoreqUpdates)
                    {
                        if (!fail)
                        {
                            fail = IsFailed(upd);
                        }
                    }
                }
            }
            return fail;
        }

        /// <summary>
        /// asc chooses the coreq list when true and the child list when false. The root is failed
        /// unless already CANCELED. The walk continues only into INSTALL_PENDING updates, so
        /// installed or already-failed branches are left alone.
        /// </summary>
        public void CancelUpdateTree(Update update, bool asc, Rendavan.Beans.Update originalUpdate = null)
        {
			// originalUpdate keeps the root through the recursion, for the log line in
			// CancelUpdate.
			if(originalUpdate == null)
			{
				originalUpdate = update;
			}

			if (update.Status != UpdateStatus.CANCELED)
			{
				this.CancelUpdate(update, originalUpdate);
			}			
			Update[] children = (asc ? update.Detector.CoreqUpdates : update.Detector.ChildUpdates);
			if (children != null && children.Length != 0)
			{
				foreach (Update innerUpdate in children)
				{                    
					if (innerUpdate.Status == UpdateStatus.INSTALL_PENDING)
					{
						this.CancelUpdateTree(innerUpdate, asc, originalUpdate);
					}
				}
			}
        }

        /// <summary>
        /// Return codes are compared as strings and any rule that matches sets true. One list
        /// applies to all packages, one to BIOS packages (by name prefix or type), one to firmware
        /// packages, and a wider list to BIOS packages of the BiosDriver brand. -1 also matches
        /// when the first install command contains ".msu". Example: 20 with package name "FW_x" is
        /// true.
        /// </summary>
        public static bool MatchCancelCondition(int iRet, Update upd)
        {            
            bool bRet = false;
            var cancelListAll = new System.Collections.Generic.List<string>() { "1618", "-1073741510" };
            var cancelListBiosSpecial = new System.Collections.Generic.List<string>() { "-1", "-10", "10", "11" };
            var cancelListFwSpecial = new System.Collections.Generic.List<string>() { "20" };
            var cancelListVan = new System.Collections.Generic.List<string>() { "-1", "-10", "10", "11", "1", "2", "4", "1701", "1702" };
            bRet = cancelListAll.Contains(iRet.ToString()) ? true : bRet;
            if (cancelListBiosSpecial.Contains(iRet.ToString()))
            {
                if (upd.Package.Name.ToLower().StartsWith("bios_") || (upd.Package.PackageType.Type == PackageType.Bios))
                {
                    bRet = true;               
                }                
            }
            if (cancelListFwSpecial.Contains(iRet.ToString()))
            {
                if (upd.Package.Name.ToLower().StartsWith("fw_") || (upd.Package.PackageType?.Type == PackageType.Firmware))
                {
                    bRet = true;
                }
            }
            if (upd != null && upd.Package?.Brand?.Type != null)
            {
                switch (upd.Package.Brand.Type)
                {
                    case Brand.BiosDriver:
                        if (cancelListVan.Contains(iRet.ToString()))
                        {
                            if (upd.Package.Name.ToLower().StartsWith("bios_") || (upd.Package.PackageType.Type == PackageType.Bios))
                            {
                                bRet = true;
                            }
                        }
                        break;
                }
            }
            if (iRet.ToString() == "-1")
            {
                if (upd?.Package?.Install?.Cmdline?.Length > 0 && upd.Package.Install.Cmdline[0].Commad.ToLower().Contains(".msu"))
                {
                    bRet = true;
                }
            }
            return bRet;
        }

        private static void UpdateXML(string title)
        {
            // Runs only when the OS version is at least 6.2.
            // A missing file is not an error.
            if (System.Environment.OSVersion.Version >= new Version(6, 2))
            {
                // Path under the application data folder that lists critical updates.
                string strFullFileName = EnvironmentManager.GetAppDataFolder() + @"session\criticalupdates.xml";

                if (!File.Exists(strFullFileName))                
                {                    
                    return;
                }
                                
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(strFullFileName);
                    // The title is placed inside single quotes in the XPath. The matched node must
                    // be a direct child of the root element, or RemoveChild throws and the catch
                    // leaves the file unsaved.
                    XmlNode node = xmlDoc.DocumentElement.SelectSingleNode("//criticalupdates//criticalupdate[title='" + title + "']");
                    if (node != null)
                    {
                        xmlDoc.DocumentElement.RemoveChild(node);
                        string strCount = xmlDoc.DocumentElement.GetAttribute("count");
                        int count = 0;
                        // The count attribute is decremented but never goes below zero. Example:
                        // "3" becomes 2, while a missing or non-numeric count parses as 0 and
                        // stays 0.
                        Int32.TryParse(strCount, out count);
                        count--;
                        if (count < 0) count = 0;
                        xmlDoc.DocumentElement.SetAttribute("count", count.ToString());
                        xmlDoc.DocumentElement.SetAttribute("lastUpdate", DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString("00") + "-" + DateTime.Now.Day.ToString("00"));
                        xmlDoc.Save(strFullFileName);
                        ETWLib _etwLib = new ETWLib();
                        _etwLib.Init();
                        _etwLib.LogMessage(string.Format("update install successful,title: {0}", title));
                    }
                }
                catch (Exception e)
                {
                }
            }
        }
		
		/// <summary>
		/// Builds the keep list for CleanFolder from external, license, readme and descriptor
		/// files, plus installer files when KeepInstallerFile is YES in any case. Doubled
		/// backslashes are collapsed in stored paths.
		/// </summary>
		private void FillArrayList(ArrayList list, Update upd)
		{			
			foreach (FileToDownloadBean fichero in upd.GetExternalFiles())
			{
				if (!list.Contains(fichero.LocalPath))
				{
					list.Add(fichero.LocalPath.Replace(@"\\", @"\"));					
				}
				
			}

            if (EnvironmentManager.Instance.KeepInstallerFile.ToUpper() == "YES")
			{				
				foreach (FileToDownloadBean fichero in upd.GetInstallerFiles())
				{					
					if (!list.Contains(fichero.LocalPath))
					{					
						list.Add(fichero.LocalPath.Replace(@"\\", @"\"));						
					}
				}
			}

			foreach (FileToDownloadBean fichero in upd.GetLicenseFiles())
			{			
				if (!list.Contains(fichero.LocalPath))
				{					
					list.Add(fichero.LocalPath.Replace(@"\\", @"\"));
										
				}				
			}

			foreach (FileToDownloadBean fichero in upd.GetReadmeFiles())
			{
				if (!list.Contains(fichero.LocalPath))
				{
					list.Add(fichero.LocalPath.Replace(@"\\", @"\"));					
				}
				
			}

			foreach (FileToDownloadBean fichero in upd.GetXmlDescriptorFile())
			{
				if (!list.Contains(fichero.LocalPath))
				{
					list.Add(fichero.LocalPath.Replace(@"\\", @"\"));					
				}
				
			}
		}

		/// <summary>
		/// Deletes every subfolder and every file not in the keep list, and ignores single delete
		/// failures. Example: "C:\d\session\Repository\pkg1\" gives "pkg1", and since the path
		/// contains "session\Repository\pkg1" cleanup proceeds.
		/// </summary>
		private void CleanFolder(string dir, ArrayList arrList)
		{
			string directory = dir.Replace(@"\\", @"\");
			if (directory.EndsWith("\\"))
			{
				directory = directory.Substring(0, directory.Length - 1);
			}
			string dirName = directory.Substring(directory.LastIndexOf("\\") + 1);			
			// The guard limits deletion to folders under a session repository. Any other path
			// returns without deleting.
			if (!dir.Contains(@"session\Repository\" + dirName))
			{
				return;
			}
			string[] dirs = Directory.GetDirectories(dir);
			
			if (dirs != null)
			{
				foreach (string innerDir in dirs)
				{
					try
					{
						DiskUtilities.DeleteDirectory(innerDir);
					}
					catch
					{
					}
				}
			}
			string[] files = Directory.GetFiles(dir);
			
			if (files != null)
			{
				foreach (string innerFile in files)
				{
					// ArrayList.Contains compares exact strings, so a keep-list path must match
					// the listed file path including case.
					if (!arrList.Contains(innerFile))
					{
						try
						{							
							File.Delete(innerFile);
						}
						catch
						{
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts non-hidden updates for the progress total; a null list gives 0.
		/// </summary>
		private int CountUpdateToShow(ArrayList updateList)
		{
			int hm = 0;
			if (updateList != null)
			{
				foreach (Update upd in updateList)
				{
					if (!upd.Package.Hide)
					{
						hm++;
					}
				}
			}
			return hm;
		}
		/// <summary>
		/// Runs WriteInRegistry and CleanRegistry twice in turn without installing anything.
		/// </summary>
		public static void Main()
        {
            PackageInstallerProcess test = new PackageInstallerProcess();
            test.WriteInRegistry();
            test.CleanRegistry();
            test.WriteInRegistry();
            test.CleanRegistry();
        }
    }
}
