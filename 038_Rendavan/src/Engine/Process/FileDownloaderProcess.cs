/*
 * Downloads the files of each requested update, reports byte progress and records each update's
 * task status. PreProcess must run first: it drops installed updates, builds the per-update file
 * lists and the progress callback, sums the file sizes and checks disk space. Start walks each
 * update's files, skipping repositories that failed to connect earlier in that update, reusing
 * local copies whose CRC matches, or downloading. It then verifies each file and drops failed
 * updates from the session request. Pause and Cancel, called from another thread, coordinate with
 * Start through three flags and two auto-reset events, and PostProcess passes the remaining
 * request on as the response.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;

using Telrevex.FileDownloader;
using Telrevex.Util;
using Rendavan.FileDownloader;
using Rendavan.Beans;
using Rendavan.Util;
using Rendavan.WMI;
using Rendavan.Environment;
using Rendavan.Sdk.Event;
using Evritra.VantageService.Utilities;
using Telrevex.UNC_Authenticator;


namespace Rendavan.Engine.Process
{
    /// <summary>
	/// Summary description for FileDownloaderProcess.
	/// </summary>
	public class FileDownloaderProcess : AbstractDownloaderProcess
	{
		/// <summary>
		/// Filled by GetUpdatesList in PreProcess with one entry per update and its file list.
		/// Start iterates it, and on cancel it marks every entry from the current index to the end.
		/// </summary>
		private UpdateToDownloadBean[] lstUpdateToDownloadBean;
		private const string PROCESS_NAME = "FileDownloaderProcess";
		
		/// <summary>
		/// Set by Pause(false) or by Cancel to release the download thread while it is blocked at a
		/// pause checkpoint in Start.
		/// </summary>
		AutoResetEvent waitEvent = new AutoResetEvent(false);
		/// <summary>
		/// Set by Start at each checkpoint and around each file. Pause waits on it to learn that
		/// the download thread has parked or resumed.
		/// </summary>
		AutoResetEvent returnEvent = new AutoResetEvent(false);
		/// <summary>
		/// Created lazily by the Downloader property, so it is never read directly elsewhere.
		/// </summary>
		IGeneralDownloader idownloader;
		/// <summary>
		/// Built by GetUpdates from the request plus deferred updates. Here only its Count is used,
		/// for TotalUpdatesToDownload.
		/// </summary>
		IList lstDownloadUpdates;
		//delegate call back to notify the downloading progress
		downloadingDelegate downDelegate;
	    // delegate call back to the GUI thread
        downloadingDelegate downDelegate4GUI;
		
		/// <summary>
		/// Sum of all positive file sizes, accumulated by CalcTotalSize. It is added to rather than
		/// reset, so PreProcess is meant to run once per instance.
		/// </summary>
		long TotalBytes = 0;
		/// <summary>
		/// Accumulated by OnDownload from the downloader's callbacks and from files that are
		/// skipped or cached.
		/// </summary>
		long DownloadedBytes = 0;
		int TotalUpdatesToDownload = 0;
        /// <summary>
        /// Static, so it is shared by every instance. This class only adds it in, subtracts it, or
        /// zeroes it inside OnDownload.
        /// </summary>
        public static long LastDownloadedBytes = 0;
		
		/// <summary>
		/// Set by Cancel and never cleared here. Start checks it before and after each file.
		/// </summary>
		bool cancelled = false;
		/// <summary>
		/// True between Pause(true) and either Pause(false) or Cancel. Start parks at its
		/// checkpoints while it is set.
		/// </summary>
		bool paused = false;
		/// <summary>
		/// True while Start is working through an update's files, and false while parked or
		/// finished. Pause uses it to decide whether pausing or resuming applies.
		/// </summary>
		bool doingdownload = false;
        
        //An repository list which isn't reach in the session
        IList repositoryList = new ArrayList();

        /// <summary>
        /// When false, Start blanks each file's CRC, so CacheFile deletes any local copy and the
        /// file is fetched again.
        /// </summary>
        private bool needCheckCRC = true;
		
		/// <summary>
		/// With no GUI callback, OnDownload still updates DownloadedBytes for the progress
		/// property, and SaveDownloadingStatus saves nothing.
		/// </summary>
		public FileDownloaderProcess(bool checkCRC) 
		{
            this.needCheckCRC = checkCRC;
		}

        /// <summary>
        /// The caller's delegate is kept only for GUI notification. The delegate handed to the
        /// downloader is created in PreProcess and points at OnDownload.
        /// </summary>
        public FileDownloaderProcess(downloadingDelegate downDelegate, bool checkCRC)
        {
            this.downDelegate4GUI = downDelegate;
            this.needCheckCRC = checkCRC;
        }
		/// <summary>
		/// Builds a fresh snapshot on every read from the byte counters.
		/// </summary>
		public override IEvent progress 
		{
            get
            {
                DownloadProcessEvent theProgress = new DownloadProcessEvent();
                theProgress.BytesDownloaded = this.DownloadedBytes;
                theProgress.BytesRemainig = this.TotalBytes - this.DownloadedBytes;
                theProgress.TotalUpdatesToDownload = this.TotalUpdatesToDownload;

                // Downloaded bytes can exceed the total (for example, when a cached or skipped
                // file is counted twice after a pause restart), so remaining bytes are clamped at
                // zero.
                if (theProgress.BytesRemainig < 0)
                {
                    theProgress.BytesRemainig = 0;
                }

                theProgress.ProcessName = this.processName;
                theProgress.GroupProcessName = this.GroupProcessName;

                // For example, 250 of 1000 bytes gives 25. At 0 bytes the result is 0, reported as
                // 1, so the bar never shows 0. Values over 100 are clamped below.
                int percent = (int)((double)this.DownloadedBytes / (double)this.TotalBytes * 100);
                theProgress.Progress = percent > 1 ? percent : 1;

                if (theProgress.Progress > 100)
                {
                    theProgress.Progress = 100;
                }

                theProgress.TotalBytesToDownload = this.TotalBytes;
                return theProgress;
            }
		}

		public override String processName 
		{
			get { return PROCESS_NAME; }
		}
		
		/// <summary>
		/// Must run before Start, because it creates downDelegate and lstUpdateToDownloadBean. It
		/// can throw NotEnoughDiskSpace from CalcTotalSize, in which case TotalUpdatesToDownload is
		/// left unset.
		/// </summary>
		public override void PreProcess()
		{
			//Logs Evritra System Update stage
			KeyProcessLogger.Instance.SetCurrentUpdateSubPhase(UpdateSubPhase.DownloadingInstaller);

			//Remove updates which have already been installed
			ArrayList lstMaterial = new ArrayList(session.UpdateRequest);

			// Enumerates the original list while removing from the copy, because removing from a
			// list inside its own foreach throws.
			foreach (Update temp in session.UpdateRequest)
			{
				if (temp.Status == UpdateStatus.INSTALL_SUCCESSFUL)
				{
					lstMaterial.Remove(temp);
				}
			}

			session.UpdateRequest = lstMaterial;

			doingdownload = false;
			downDelegate = new downloadingDelegate(this.OnDownload);

			// Besides collecting updates, GetUpdates also turns paused or cancelled statuses back
			// into PICK_LIST.
			lstDownloadUpdates = GetUpdates();
			FileToDownloadBean[] lstFileToDownloadBean = null;
			// Only the per-update array is used afterwards. The file-level array returned here is
			// discarded.
			GetUpdatesList(ref lstFileToDownloadBean, ref lstUpdateToDownloadBean);
			
			CalcTotalSize(lstUpdateToDownloadBean);

			TotalUpdatesToDownload = lstDownloadUpdates == null ? 0 : lstDownloadUpdates.Count;
		}

        /// <summary>
        /// Linear search with a case-sensitive Id match. Returns null for a null or empty id, a
        /// null request, or no match.
        /// </summary>
        public Update GetUpdateByPackageId(string packageID)
        {
            if (string.IsNullOrEmpty(packageID))
            {
                return null;
            }

            if ( session.UpdateRequest != null)
            {
                foreach (Update temp in session.UpdateRequest)
                {
                    if (temp.Id == packageID)
                    {
                        return temp;
                    }
                }
            }
            
            return null;
        }
        
		/// <summary>
		/// For each update, downloads its files in order, handles pause, resume and cancel at
		/// checkpoints, then verifies the files and sets the task status to downloaded,
		/// downloadfailed or installfailed.
		/// </summary>
		public override void Start()
		{
            if (lstUpdateToDownloadBean != null)
            {
                for (int m = 0; m < lstUpdateToDownloadBean.Length; ++m)
                {
                    UpdateToDownloadBean bean = lstUpdateToDownloadBean[m];

                    // The update can be missing from the request, for example after PreProcess
                    // removed it as installed. Its files are still processed, only the package
                    // info logging is skipped.
                    Update update = this.GetUpdateByPackageId(bean.packageid);

                    if (update != null)
                    {
                        //Log the Installing Package Info
                        KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(update.Id, update.Source, update.Package.Reboot.Type, update.Package.Version, update.Title);
                    }

                    IList lstFileToDownloadBean = bean.lstFileToDownloadBean;

                    // An update with no files, or with a null list, is skipped without any task
                    // status change.
                    if (lstFileToDownloadBean != null && Downloader != null && lstFileToDownloadBean.Count > 0)
                    {
                        // download update
                        ClearDisconnectedList();
                        // Remembers the file being handled, so that a pause after that file
                        // restarts the same file.
                        int iDownloadIndex = 0;
                        doingdownload = true;
                        LogUtil.Logger.Info("****The FileDownloaderProcess Start begin-->PackageId: " + bean.packageid + ", Bean Count: " + lstFileToDownloadBean.Count);

                        UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(bean.packageid, UpdateTaskStatus.downloading, false);

                        for (int iLoop = 0; iLoop < lstFileToDownloadBean.Count; ++iLoop)
                        {
                            UNCAuthenticator.ConnectFromConnector = false;

                            iDownloadIndex = iLoop;

                            FileToDownloadBean file = lstFileToDownloadBean[iLoop] as FileToDownloadBean;

                            if (file != null)
                            {
                                LogUtil.Logger.Info("FileDownloaderProcess Start download : " + file.LocalPath + " Size:" + file.Size);
                                
                                //If needCheckCRC == false,  the file don't check CRC. downloading every time.
                                if (needCheckCRC == false)
                                {
                                    // An empty CRC makes CacheFile treat the file as not cacheable
                                    // and delete any existing copy.
                                    file.CRC = string.Empty;
                                }
                                //when the file pasued, the file must be downloaded again to refresh the log and temp files.
                                if (paused)
                                {
                                    LogUtil.Logger.Info("****************************** Pause: ");

                                    // Pause checkpoint before the file. Clearing doingdownload and
                                    // setting returnEvent lets a blocked Pause(true) return; the
                                    // thread then waits until Pause(false) or Cancel sets
                                    // waitEvent.
                                    doingdownload = false;
                                    returnEvent.Set();
                                    waitEvent.WaitOne();
                                    doingdownload = true;

                                    LogUtil.Logger.Info("******************************Continue: ");
                                }

                                // After Cancel releases a paused thread, this check stops the loop
                                // before another file starts.
                                if (cancelled)
                                {
                                    break;
                                }

                                try
                                {
                                    // Wakes a Pause(false) caller that is waiting for the thread
                                    // to resume.
                                    returnEvent.Set();

                                    // For a repository that already refused a connection in this
                                    // update, the file is not fetched. Its leftover log and temp
                                    // files are removed and its size is counted so progress still
                                    // advances, and the existence check after the loop then fails
                                    // the update.
                                    if (this.IsDisconnected(file.RepositoryLocation))
                                    {
                                        FileDownloadInfo info = new FileDownloadInfo(file);
                                        info.DeleteLogAndTempFiles();
                                        downDelegate(file.Size);
                                        
                                    }
                                    else if(CacheFile(file))
                                    {
                                        //if the probe file is already in the local file system and the CRC is checked and updated
                                        //then Nextstep to Successful in state generator
                                        file.Status = DownloadStatus.SUCCESSFULLY;
                                        // A valid cached file counts its full size toward progress
                                        // without any download.
                                        downDelegate(file.Size);
                                    }
                                    else
                                    {
                                        // The downloader reports progress through downDelegate,
                                        // which is OnDownload. Pause(true) calls Downloader.Stop
                                        // while this call is running.
                                        Downloader.Download(file, downDelegate);
                                    }

                                    returnEvent.Set();
                                }
                                catch (Exception e)
                                {
                                    // Any failure marks the update downloadfailed, but the loop
                                    // goes on to the next file. The later verification can still
                                    // change the status.
                                    UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(bean.packageid, UpdateTaskStatus.downloadfailed, false);

                                    if (e is ConnectException)
                                    {
                                        KeyProcessLogger.Instance.LogFailInfo("file download failed due to network issue");
                                        LogUtil.Logger.Info("The Repository can not reach: " + file.RepositoryLocation + "e:" + e.Message);
                                        // Later files from the same repository are skipped for the
                                        // rest of this update. The list is cleared when the next
                                        // update starts.
                                        this.AddDisconnectedInList(file.RepositoryLocation);
                                    }
                                    else
                                    {
                                        KeyProcessLogger.Instance.LogFailInfo("file download failed");
                                        LogUtil.Logger.Info("Something unexcepted happen in FileDownloaderProcess::Start(), e:" + e.Message);
                                    }
                                }

                                // Pause checkpoint after the file. Setting iLoop to iDownloadIndex
                                // - 1 makes the loop's ++iLoop redo the same file: paused on file
                                // 2, iLoop becomes 1, then 2 again.
                                if (paused)
                                {
                                    LogUtil.Logger.Info("***************************** Pause: ");
                                    doingdownload = false;
                                    returnEvent.Set();
                                    waitEvent.WaitOne();
                                    doingdownload = true;
                                    LogUtil.Logger.Info("***************************** Continue: ");

                                    //refresh the download process with file package which paused downloading.
                                    iLoop = iDownloadIndex - 1;
                                    // Second signal, for the Pause(false) caller, which waits on
                                    // returnEvent after setting waitEvent.
                                    returnEvent.Set();
                                }
                            }
                            else
                            {
                                LogUtil.Logger.Info("*************************bean is null: " + iLoop);
                            }

                            if (cancelled)
                            {
                                break;
                            }
                        }

                        //Process End
                        if (cancelled)
                        {
                            // On system suspend, Start returns without marking the remaining
                            // updates cancelled, so their task status stays as it was.
                            if (EnvironmentManager.Instance.IsSystemSuspend)
                            {
                                LogUtil.Logger.Info("The FileDownloaderProcess is stopped because system is supending.");
                                returnEvent.Set();
                                return;
                            }

                            // Marks the current update, index m, and every later one as
                            // manuallyCancelled. A failure entry is logged for each one still in
                            // the request.
                            for (int j = m; j < lstUpdateToDownloadBean.Length; ++j)
                            {
                                UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(lstUpdateToDownloadBean[j].packageid, UpdateTaskStatus.manuallyCancelled, false);

                                Update ua = this.GetUpdateByPackageId(lstUpdateToDownloadBean[j].packageid);

                                if (ua != null)
                                {
                                    KeyProcessLogger.Instance.SetCurrentInstallingPackageInfo(ua.Id, ua.Source, ua.Package.Reboot.Type, ua.Package.Version, ua.Title);
                                    KeyProcessLogger.Instance.LogFailInfo("update was cancelled by the user");
                                }
                            }

                            // Wakes a Pause(true) caller looping on returnEvent, so it sees
                            // cancelled and returns.
                            returnEvent.Set();

                            return;
                        }

                        doingdownload = false;
                        returnEvent.Set();
                        LogUtil.Logger.Info("The FileDownloaderProcess Start End:  " + iDownloadIndex);

                        bool hasDownloaded = true;
                        // Checks files in order and stops at the first failure. A missing file
                        // gives downloadfailed; a CRC mismatch gives installfailed, sends a metric
                        // and deletes the file. Both cases drop the update from the request.
                        foreach (FileToDownloadBean downloadedBean in lstFileToDownloadBean)
                        {
                            if (!File.Exists(downloadedBean.LocalPath))
                            {
                                hasDownloaded=false;
                                ChangeInstallDateAndUpdateList(bean);

                                UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(bean.packageid, UpdateTaskStatus.downloadfailed, false);
                                KeyProcessLogger.Instance.LogFailInfo(
                                    string.Format("The update {0} download failed, the file {1} does not exist!",bean.packageid, downloadedBean.LocalPath));
                                break;
                            }
                            else if (!StringUtil.CheckFileCRC(downloadedBean.LocalPath, downloadedBean.CRC))
                            {
                                hasDownloaded = false;
                                //Get Computed CRC
                                String computedCrc = EnvironmentUtilities.GetFailedComputedCrc(downloadedBean.LocalPath);
                                KeyProcessLogger.Instance.LogFailInfo("the package " + bean.packageid + " file " + downloadedBean.LocalPath + " CRC is not match");

                                //W5_COMMON_ATTEMPT_EXECRC_NOTVALIDATED
                                String crcValidatedFailstr = "Compared EXE CRC " + downloadedBean.CRC + " with "
                                + computedCrc + " and they do not match.";
                                string updateTitle = string.Empty;

                                // Used only for the metric. The title stays empty if the update is
                                // no longer in the request.
                                foreach (Update requested in session.UpdateRequest)
                                {
                                    if (bean.packageid == requested.Id)
                                    {
                                        updateTitle = requested.Title;
                                        break;
                                    }
                                }

                                MetricCollectionSub.NotValidatedCRC("Success", "EXE CRC's do not match", downloadedBean.CRC, computedCrc, updateTitle, crcValidatedFailstr, MetricEventFactory.Constants.TaskName.InstallUpdate.ToString());
                                
                                ChangeInstallDateAndUpdateList(bean);
                                UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(bean.packageid, UpdateTaskStatus.installfailed, false);

                                //Remove the package which downloaded with crc failed
                                LogUtil.Logger.Info(
                                    string.Format("The update {0} download failed, the CRC of the file {1} is incorrect!", bean.packageid,downloadedBean.LocalPath));

                                File.Delete(downloadedBean.LocalPath);
                                break;
                            }
                        }

                        // Reached as downloaded only when every file exists and passes the CRC
                        // check, even if a download attempt threw earlier.
                        if (hasDownloaded)
                        {
                            UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(bean.packageid, UpdateTaskStatus.downloaded, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first request entry whose Id matches, via a copy of the list, and stamps its
        /// InstallDate with the current ticks before persisting it. PostProcess then no longer
        /// passes this update on.
        /// </summary>
        private void ChangeInstallDateAndUpdateList(UpdateToDownloadBean updatebean)
        {
            ArrayList lstMaterial = new ArrayList(session.UpdateRequest);

            foreach (Update temp in session.UpdateRequest)
            {
                if (updatebean.packageid == temp.Id)
                {
                    lstMaterial.Remove(temp);

                    temp.InstallDate = System.DateTime.Now.Ticks;

                    DataBase.Instance.ChangeInstallDate(temp, true);
                    break;
                }
            }
            
            session.UpdateRequest = lstMaterial;
        }

		public override void PostProcess()
		{
			// By now the request holds only updates that were not installed beforehand and did not
			// fail verification.
			session.UpdateResponse = session.UpdateRequest;
		}
		
		/// <summary>
		/// Both branches block until Start signals returnEvent, so this must be called from a
		/// thread other than the one running Start. Returns true only when it actually paused or
		/// resumed.
		/// </summary>
		public override bool Pause( bool bPause )
		{
			bool result = false;
			
			if( bPause )
			{
				if(doingdownload)
				{
					paused = true;
					Downloader.Stop();
					// Start sets returnEvent at points that are not pauses, so a wake-up alone
					// does not mean the thread has parked. The flags are checked again after each
					// wake.
					while (doingdownload && !cancelled)
					{
						returnEvent.WaitOne();
					}
					result = true;
				}
			}
			else
			{
				// Resuming only applies once Start has parked, that is, after doingdownload was
				// cleared at a checkpoint.
				if( !doingdownload )
				{
					paused = false;
					waitEvent.Set();
					returnEvent.WaitOne();
					result = true;
				}
			}
			
			return result;
		}
		
		public override void Cancel()
		{
			// A paused thread is blocked on waitEvent, so Cancel first saves the downloading
			// status, then clears paused and sets waitEvent so Start reaches its cancelled check.
			// When not paused, Start sees the flag after the current file.
			if(paused)
			{
				this.SaveDownloadingStatus();

				cancelled = true;
				paused = false;
				Downloader.Stop();
				waitEvent.Set();
			}
			else
			{
				cancelled = true;
				Downloader.Stop();
			}
		}
		
		/// <summary>
		/// Creates a GeneralDownloader on first use and returns the same instance afterwards.
		/// </summary>
		protected IGeneralDownloader Downloader 
		{
			get 
			{
				if( idownloader == null )
				{
					idownloader = new GeneralDownloader();
				}			
				return idownloader;
			}
		}
		
        /// <summary>
        /// Returns true only when the file has a non-empty CRC, exists locally and matches it. A
        /// mismatched copy is recorded and deleted, and a copy with no CRC is deleted, so both
        /// cases are downloaded fresh.
        /// </summary>
        private bool CacheFile(FileToDownloadBean fileBean)
		{
			FileInfo fi = new FileInfo( fileBean.LocalPath );

			bool returnValue = false;
			
			if( fileBean.CRC != null && fileBean.CRC != "" )
			{
				if(fi.Exists)
				{
					LogUtil.Logger.Info(fileBean.LocalPath + " is already in the local file system, we will proceed to check the CRC against the current specified CRC for this download-> " + fileBean.CRC);
					
					if(CrcGenerator.ValidateCrc(fileBean.LocalPath, fileBean.CRC, true))
					{
						LogUtil.Logger.Info(fileBean.LocalPath + " CRC matched with the local file CRC, this file won't be downloaded");
						returnValue = true;
					}
					else
					{
						LogUtil.Logger.Info(fileBean.LocalPath + " CRC " + fileBean.CRC + " didn't matched with the local file CRC, this file will be downloaded and the current file in the client system will be deleted.");

				        EnvironmentUtilities.RecordCrcFailedFileInCache(fileBean.LocalPath, String.Empty, String.Empty);

                        File.Delete(fileBean.LocalPath);
					}
				}
			}
			else
			{
				if (File.Exists(fileBean.LocalPath))
				{
					LogUtil.Logger.Info(fileBean.LocalPath + " does not have a CRC, since it's not a candidate file to be cached, it will be erased.");
                    File.Delete(fileBean.LocalPath);
				}
			}
			
			return returnValue;
		}
			
		/// <summary>
		/// Adds up only positive sizes, then checks the total against free space on the volume of
		/// the first such file. The other files are assumed to share that volume.
		/// </summary>
		private void CalcTotalSize(UpdateToDownloadBean[] lstUpdateToDownloadBean)
		{
			FileToDownloadBean bean = null;
			if (lstUpdateToDownloadBean != null)
			{
				foreach (UpdateToDownloadBean temp in lstUpdateToDownloadBean)
				{
					if (temp.lstFileToDownloadBean != null)
					{
						foreach (FileToDownloadBean fileBean in temp.lstFileToDownloadBean)
						{
							if (fileBean.Size > 0)
							{
								TotalBytes += fileBean.Size;
								if (bean == null)
								{
									bean = fileBean;
								}
							}
						}
					}
				}

				if (TotalBytes > 0 && bean != null)
				{
					string fn = bean.LocalPath;
					// For example, "C:\dl\a.exe" gives IndexOf(':') = 1, so Substring(0, 2) yields
					// "C:". The check fails when the total is equal to or greater than the free
					// space.
					string path = fn.Substring(0, fn.IndexOf(Path.VolumeSeparatorChar.ToString()) + 1);
					if ((ulong)TotalBytes >= DiskUtilities.AvailableDiskSpaceByAPI(path))
					{
						throw new NotEnoughDiskSpace("Insufficient disk space");
					}
				}
			}
		}

		public IList GetUpdates()
		{
			ArrayList lstMaterial = new ArrayList(20);

			if (this.session.UpdateRequest != null)
			{
				// Deferred updates are added only when a request exists. The request comes first
				// in the list.
				lstMaterial.AddRange(this.session.UpdateRequest);
				if (this.session.DeferredUpdates != null)
				{
					lstMaterial.AddRange(this.session.DeferredUpdates);
				}
			}

			lstMaterial.TrimToSize();

			foreach (Update temp in lstMaterial)
			{
				string repository = temp.RepositoryLocation;
				// These statuses are written by SaveDownloadingStatus on a paused cancel. Turning
				// them back into PICK_LIST lets the updates be picked again.
				if (temp.Status == UpdateStatus.INSTALL_PAUSE_CANCEL || temp.Status == UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED)
				{
					temp.Status = UpdateStatus.PICK_LIST;
				}

			}

			return lstMaterial;
		}

        /// <summary>
        /// Called when each update's file loop starts, so a repository's disconnection counts only
        /// within one update.
        /// </summary>
        private void ClearDisconnectedList()
        {
            this.repositoryList.Clear();
        }
        private void AddDisconnectedInList(string repository)
        {
            // Avoids duplicate entries. IsDisconnected compares repository names
            // case-insensitively.
            if (!this.IsDisconnected(repository))
            {
                this.repositoryList.Add(repository);
            }
        }
        private bool IsDisconnected(string repository)
        {
            bool isExisted = false;
            // Both sides are lower-cased, so "\\Srv\Share" and "\\srv\share" count as the same
            // repository.
            string targetRepository = repository.ToLower();
            foreach(string connectedRepository in this.repositoryList)
            {
                if (targetRepository.Equals(connectedRepository.ToLower()))
                {
                    isExisted = true;
                    break;
                }
            }
            return isExisted;
        }
		/// <summary>
		/// Besides ordinary sizes, the downloader can send the special -999 value. Each change to
		/// the counter is pushed to the GUI callback when one was given.
		/// </summary>
		private void OnDownload( long DownloadedSize )
		{
			/*Calculating the speed of downloading in intervals of 1 second.
			 * Returned is actual bytes as we want to know how much was downloaded, 
			 * but the interval is 1 second, so we can calculate actuall download speed
			 * in 1 second interval.*/
			//SpeedIndicatorEvent -999 is a special size to indicate that we should clear the download speed event
			if(-999 == DownloadedSize)
			{
                // Undoes the carried-over amount instead of adding a size. For example, 500
                // downloaded with LastDownloadedBytes at 100 becomes 400.
                DownloadedBytes -= LastDownloadedBytes;

                if (this.downDelegate4GUI != null)
                {
                    this.downDelegate4GUI(DownloadedBytes);
                }
			}
			else
			{
				// Other negative sizes, and any size after cancel, are ignored and the GUI is not
				// notified.
				if( DownloadedSize < 0 || cancelled )
				{
					return;
				}

				// Any carried-over amount is added once and then zeroed. For example, 100
				// downloaded, a size of 50 and a carry of 0 gives 150.
				DownloadedBytes += DownloadedSize + LastDownloadedBytes;
                LastDownloadedBytes = 0;

                if (this.downDelegate4GUI != null)
				{      
					this.downDelegate4GUI(DownloadedBytes);
				}
			}
		}
        /// <summary>
        /// The file downloading has been paused or at downloading status, the Dat file shouldn't be changed and the new
        /// user session must import this download status and continue to download this update.
        /// 
        /// If a log and temp file is saved, and a new user session started and want to download it, at least that the same update
        /// in system should be changed status and active it.
        /// </summary>
        public void SaveDownloadingStatus()
        {
            // Persists statuses only for an instance built with a GUI callback. Declined and
            // deferred request entries keep their status, while every deferred update gets the
            // deferred pause status.
            if (this.downDelegate4GUI != null)
            {
                DataBase db = DataBase.Instance;

                if (this.session.UpdateRequest != null)
                {
                    foreach (Update update in this.session.UpdateRequest)
                    {
                        if (update.Status != UpdateStatus.DECLINED && update.Status != UpdateStatus.DEFERRED)
                        {
                            //Save the downloading status for the update which is being downloading.
                            db.ChangeStatus(update, UpdateStatus.INSTALL_PAUSE_CANCEL);
                        }
                    }
                }

                if (this.session.DeferredUpdates != null)
                {
                    foreach (Update update in this.session.DeferredUpdates)
                    {
                        //Status is Deferred 
                        db.ChangeStatus(update, UpdateStatus.INSTALL_PAUSE_CANCEL_DEFERRED);
                    }
                }
            }
        }
	}
}
