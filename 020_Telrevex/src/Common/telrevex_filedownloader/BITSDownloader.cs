/*
 * Downloads one file through the Windows Background Intelligent Transfer Service and reports the
 * outcome as a DownloadStatus. StartDownload creates a named job on a shared copy manager, applies
 * proxy settings and registers a BitsCallback. It then blocks, waking on each progress
 * notification, until the job finishes or no notification arrives within MilliSecondTimeout. The
 * callback records the job state and turns cumulative byte counts into deltas that feed
 * DownloadedBytes and the caller's delegate. HandleJobResult then completes or cancels the job
 * and, on failures other than HTTP errors, marks BITS unavailable through BitsStateManager.
 * fileToDownloadBean must be set before StartDownload.
 */
using static Vanara.PInvoke.BITS;
using Vanara.PInvoke;
using Telrevex.ConnectionSettings;
using Evritra.VantageService.Utilities;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Telrevex.FileDownloader;
using Common.telrevex_util;
using Telrevex.Util;

namespace Common.telrevex_filedownloader
{
    public class BITSDownloader : DownloadReporter, IFileDownloader
    {      
        /// <summary>
        /// One COM copy manager is created on first use and shared by every downloader instance and
        /// by ClearAllJobs.
        /// </summary>
        private static readonly Lazy<IBackgroundCopyManager> _managerInstance = new Lazy<IBackgroundCopyManager>(() => (IBackgroundCopyManager)new BackgroundCopyManager());
        public static IBackgroundCopyManager ManagerInstance => _managerInstance.Value;
        /// <summary>
        /// Each job's display name is this prefix plus the local file name, and ClearAllJobs
        /// matches on the prefix to find jobs left behind.
        /// </summary>
        public static readonly string DisplayNamePrefix = "EvritraSystemUpdateAddinDownloadJobs_F2C222D2-07EA-493B-8CB1-39BD634D0E3A_";
        /// <summary>
        /// Held as IBackgroundCopyJob2 so SetCredentials can be called for proxy authentication;
        /// stays null until StartDownload creates the job.
        /// </summary>
        private IBackgroundCopyJob2 job;
        /// <summary>
        /// Wrapped delegate stored by SetDownloadDelegate; the default callback forwards each byte
        /// delta to it.
        /// </summary>
        protected downloadingDelegate downDelegate;
        private ConnectionSettingsBean _connectionSettingsBean;
        private FileToDownloadBean _fileToDownloadBean;
        private long _totalBytes;
        private long _downloadedBytes;        
        private BitsCallback bitsCallback;
        private DownloadStatus _responseStatus;

        /// <summary>
        /// Used twice: as the wait window in StartDownload and, divided by 1000, as the BITS
        /// no-progress timeout in seconds.
        /// </summary>
        private int _milliSecondTimeout = 60000;
        public int MilliSecondTimeout
        {
            get => _milliSecondTimeout;
            set => _milliSecondTimeout = value;
        }

        public ConnectionSettingsBean connectionSettingsBean
        {
            get => _connectionSettingsBean;
            set => _connectionSettingsBean = value;
        }

        public FileToDownloadBean fileToDownloadBean
        {
            get => _fileToDownloadBean;
            set => _fileToDownloadBean = value;
        }

        /// <summary>
        /// Set from the bean's Size when the download starts, not from anything BITS reports.
        /// </summary>
        public long TotalBytes
        {
            get => _totalBytes;
            set => _totalBytes = value;
        }

        public long DownloadedBytes
        {
            get => _downloadedBytes;
            set => _downloadedBytes = value;
        }

        /// <summary>
        /// Last state the callback recorded, not a fresh query to BITS; it keeps the enum's default
        /// value until a notification or Cancel arrives.
        /// </summary>
        public BG_JOB_STATE? JobState => bitsCallback?.JobState;
        /// <summary>
        /// Queries BITS again on every access, and is null while no job exists.
        /// </summary>
        private IBackgroundCopyError JobError => job?.GetError();
        public DownloadStatus ResponseStatus => _responseStatus;

        /// <summary>
        /// COM-visible so BITS can call the notification methods on this object.
        /// </summary>
        [ComVisible(true)]
        public class BitsCallback : IBackgroundCopyCallback
        {
            /// <summary>
            /// Completes once per download, with true for transferred and false for error or
            /// cancel; TrySetResult turns later terminal notifications into no-ops.
            /// </summary>
            public TaskCompletionSource<bool> TaskCompletionSource { get; } = new TaskCompletionSource<bool>();
            /// <summary>
            /// Signals one round of progress; StartDownload swaps in a fresh one through
            /// ResetProgressSource after each wake-up.
            /// </summary>
            public TaskCompletionSource<bool> ProgressSource { get; private set; } = new TaskCompletionSource<bool>();
            /// <summary>
            /// Keeps completing ProgressSource and replacing it from interleaving across threads.
            /// </summary>
            private readonly object _progressLock = new object();
            private downloadingDelegate downloadProgressChanged;
            /// <summary>
            /// Cumulative byte count seen at the previous modification, used to turn BITS totals
            /// into deltas.
            /// </summary>
            private long _lastBytesTransferred;

            public BitsCallback(downloadingDelegate downloadProgressChanged)
            {
                this.downloadProgressChanged = downloadProgressChanged;
            }
            
            public BG_JOB_STATE JobState { get; private set; }
            
            public void JobTransferred(IBackgroundCopyJob pJob)
            {
                JobState = BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED;
                TaskCompletionSource.TrySetResult(true);
            }

            public void JobError(IBackgroundCopyJob pJob, IBackgroundCopyError pError)
            {
                JobState = BG_JOB_STATE.BG_JOB_STATE_ERROR;
                TaskCompletionSource.TrySetResult(false);
            }

            /// <summary>
            /// BITS reports cumulative bytes, so only the difference is passed on: after totals of
            /// 1024 and then 4096, the delegate receives 1024 and then 3072. A modification with no
            /// new bytes still reports 0 and still wakes the wait loop.
            /// </summary>
            public void JobModification(IBackgroundCopyJob pJob, uint dwReserved)
            {
                var state = pJob.GetState();
                JobState = state;
                var progress = pJob.GetProgress();
                var transferred = (long)progress.BytesTransferred;
                downloadProgressChanged(transferred - _lastBytesTransferred);
                _lastBytesTransferred = transferred;
                lock (_progressLock)
                {
                    ProgressSource.TrySetResult(true);
                }                   
            }

            /// <summary>
            /// Replaces the source only when it has already completed, so a still-pending source
            /// keeps its waiters.
            /// </summary>
            public void ResetProgressSource()
            {
                lock (_progressLock)
                {
                    if (ProgressSource.Task.IsCompleted)
                    {
                        ProgressSource = new TaskCompletionSource<bool>();
                    }
                }
            }
            /// <summary>
            /// Lets the downloader end the wait loop and mark the result as cancelled without any
            /// notification from BITS.
            /// </summary>
            public void Cancel()
            {
                JobState = BG_JOB_STATE.BG_JOB_STATE_CANCELLED;
                TaskCompletionSource.TrySetResult(false);
            }
        }

        /// <summary>
        /// The default callback adds each delta to _downloadedBytes and forwards it to
        /// downDelegate, which is read at call time, so a delegate set later still receives
        /// progress; a supplied callback bypasses both.
        /// </summary>
        public BITSDownloader(ConnectionSettingsBean connectionSettingsBean, BitsCallback bitsCallback = null)
        {
            this.connectionSettingsBean = connectionSettingsBean;
            this.bitsCallback = bitsCallback ?? new BitsCallback(
                (long bytes) =>
                {
                    _downloadedBytes += bytes;
                    downDelegate?.Invoke(bytes);
                }
            );
        }
              
        /// <summary>
        /// Each step is guarded separately, so a failure cancelling the BITS job still completes
        /// the callback's task and releases the wait loop in StartDownload.
        /// </summary>
        public void CancelDownload()
        {            
            try
            {
                job?.Cancel();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("Exception occurred while cancelling BITS job: " + ex.Message);
            }
            try
            {
                bitsCallback?.Cancel();                
            }
            catch (Exception ex)
            {               
                LogUtil.Logger.Warn("Exception occurred while cancelling BITS callback: " + ex.Message);
            }
            LogUtil.Logger.Info($"BITS job {Path.GetFileName(fileToDownloadBean?.LocalPath)} has been canceled.");
        }
        
        /// <summary>
        /// Wraps the delegate in a null-checking lambda, so passing null makes progress reporting a
        /// no-op.
        /// </summary>
        public void SetDownloadDelegate(downloadingDelegate downDelegate)
        {
            this.downDelegate = (long bytes) =>
            {
                downDelegate?.Invoke(bytes);
            };
        }
       
        /// <summary>
        /// Blocks the calling thread until the job ends or times out; HandleJobResult runs
        /// afterwards even when setup throws, and it sets ResponseStatus.
        /// </summary>
        public void StartDownload()
        {                        
            try
            {
                // Creates the target folder first so BITS has a directory to write LocalPath into.
                PreDownload();
                ManagerInstance.CreateJob($"{DisplayNamePrefix}{Path.GetFileName(fileToDownloadBean.LocalPath)}", BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out var _jobGuid, out var _job);
                job = (IBackgroundCopyJob2)_job;
                SetBitsProxy(job, connectionSettingsBean);
                job.AddFile(fileToDownloadBean.ServerPath, fileToDownloadBean.LocalPath);                
                // The callback and notify flags are set while the job is still suspended, before
                // Resume starts the transfer.
                job.SetNotifyInterface(bitsCallback);
                job.SetNotifyFlags(BG_NOTIFY.BG_NOTIFY_JOB_TRANSFERRED | BG_NOTIFY.BG_NOTIFY_JOB_ERROR | BG_NOTIFY.BG_NOTIFY_JOB_MODIFICATION);
                // With the default 60000 ms this is 60 seconds; any value below 1000 ms gives 0
                // through integer division.
                job.SetNoProgressTimeout((uint)(MilliSecondTimeout/1000));
                job.Resume();
                TotalBytes = fileToDownloadBean.Size;
                
                // Progress restarts the wait, so the timeout counts only idle time: with the
                // default 60000 ms, a download that reports every 30 seconds runs to completion,
                // while 60000 ms with no notification cancels it.
                while (true)
                {
                    var task = Task.WhenAny(
                        bitsCallback.TaskCompletionSource.Task,
                        bitsCallback.ProgressSource.Task,
                        Task.Delay(MilliSecondTimeout)
                    ).Result;

                    // Completion by transfer, error or cancel ends the loop; HandleJobResult reads
                    // the outcome from JobState.
                    if (task == bitsCallback.TaskCompletionSource.Task)
                        break;
                    else if (task == bitsCallback.ProgressSource.Task)
                    {
                        bitsCallback.ResetProgressSource();
                        continue;
                    }
                    // Cancels both the job and the callback, leaving JobState cancelled so the
                    // result becomes Failed.
                    TimeoutCancelDownload();
                    LogUtil.Logger.Warn("BITS job timed out: no progress or completion within 60 seconds.");
                    break;
                }                
            }
            catch (Exception ex)
            {
                // Setup or wait failures mark BITS unavailable, and that setter also persists the
                // state through BitsStateManager.
                BitsStateManager.IsBitsAvailable = false;
                LogUtil.Logger.Error($"Exception while using BITS download, e:{ex.Message}");
            }
            HandleJobResult();
        }
        /// <summary>
        /// A null bean leaves the job's proxy settings untouched; connection types other than
        /// DIRECT and PROXY also keep the defaults.
        /// </summary>
        private void SetBitsProxy(IBackgroundCopyJob2 job, ConnectionSettingsBean connBean)
        {
            if (connBean == null)
                return;

            if (connBean.ConnectionType == CONNECTION_TYPE.DIRECT)
            {
                job.SetProxySettings(BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_NO_PROXY, null, null);
            }
            else if (connBean.ConnectionType == CONNECTION_TYPE.PROXY && !string.IsNullOrEmpty(connBean.HostAddress))
            {
                // A port of 0 is left out: host "proxy" with port 8080 gives "proxy:8080", while
                // port 0 gives just "proxy".
                string proxyList = connBean.HostPort != 0 ? string.Format("{0}:{1}", connBean.HostAddress, connBean.HostPort) : connBean.HostAddress;
                job.SetProxySettings(BG_JOB_PROXY_USAGE.BG_JOB_PROXY_USAGE_OVERRIDE, proxyList, null);

                // Basic credentials go to the proxy only when authentication is required and a
                // user name is set; the secure password is converted to a plain string for the
                // BITS structure.
                if (connBean.NeedsAuthentication && !string.IsNullOrEmpty(connBean.User))
                {
                    var credentials = new BG_AUTH_CREDENTIALS
                    {
                        Target = BG_AUTH_TARGET.BG_AUTH_TARGET_PROXY,
                        Scheme = BG_AUTH_SCHEME.BG_AUTH_SCHEME_BASIC,
                        Credentials = new BG_AUTH_CREDENTIALS.BG_AUTH_CREDENTIALS_UNION
                        {
                            Basic = new BG_AUTH_CREDENTIALS.BG_AUTH_CREDENTIALS_UNION.BG_BASIC_CREDENTIALS
                            {
                                UserName = connBean.User,
                                Password = SecureStringHelper.ToPlainString(connBean.Password)
                            }
                        }
                    };
                    job.SetCredentials(ref credentials);
                }
            }                       
        }

        /// <summary>
        /// Directory.CreateDirectory builds every missing level of the path.
        /// </summary>
        private void PreDownload()
        {
            FileInfo fileInfo = new FileInfo(fileToDownloadBean.LocalPath);
            LogUtil.Logger.Info($"The folder structure for the current download is: {fileInfo.Directory}");
            if (!fileInfo.Directory.Exists)
            {
                LogUtil.Logger.Trace($"The directory structure: {fileInfo.DirectoryName}, does not exist, it will be created");
                Directory.CreateDirectory(fileInfo.DirectoryName);
                LogUtil.Logger.Trace($"The directory structure: {fileInfo.DirectoryName} created successfully");
            }
        }

        /// <summary>
        /// Maps the final callback state to ResponseStatus; any exception inside, including one
        /// from the error branch, ends in the catch with Failed and BITS marked unavailable.
        /// </summary>
        private void HandleJobResult()
        {
            try
            {
              
                if (JobState == BG_JOB_STATE.BG_JOB_STATE_TRANSFERRED)
                {
                    // BITS only makes the downloaded file available at LocalPath once the job is
                    // completed.
                    job.Complete();
                    LogUtil.Logger.Info($"BITS has successfully downloaded {Path.GetFileName(fileToDownloadBean?.LocalPath)}." +
                                $"State: {JobState}");
                    _responseStatus = DownloadStatus.Downloaded;
                }
                else if (JobState == BG_JOB_STATE.BG_JOB_STATE_CANCELLED)
                {
                    LogUtil.Logger.Info($"BITS download for {Path.GetFileName(fileToDownloadBean?.LocalPath)} was cancelled.");
                    _responseStatus = DownloadStatus.Failed;
                }
                else
                {
                    // Errors in the HTTP facility are server response codes and leave BITS marked
                    // available; any other facility is treated as BITS itself failing.
                    JobError.GetError(out var context, out var hresult);
                    if (hresult.Facility.Equals(HRESULT.FacilityCode.FACILITY_HTTP))
                    {
                        LogUtil.Logger.Warn($"BITS fail to download {Path.GetFileName(fileToDownloadBean.LocalPath)} " +
                               $"due to {JobError?.GetErrorDescription(0x0409)} " +
                               $"with error code {hresult.Facility} : {hresult.Code}");
                    }
                    else
                    {
                        // Hresult is set before IsBitsAvailable because that setter saves the
                        // state file, which reads the stored HRESULT.
                        BitsStateManager.Hresult = hresult;
                        BitsStateManager.IsBitsAvailable = false;
                        LogUtil.Logger.Warn($"BITS service is not available due to {JobError?.GetErrorDescription(0x0409)} " +
                               $"with error code {hresult.Facility} : {hresult.Code}");
                    }
                        
                    // The failed job is cancelled so it does not stay in the BITS queue.
                    job.Cancel();
                    _responseStatus = DownloadStatus.Failed;
                }
            }
            catch (Exception ex)
            {
                // Ensure BITS job is cancelled on any error
                try { job?.Cancel(); }
                catch (Exception cancelEx) 
                {
                    LogUtil.Logger.Warn($"Exception occurred while cancelling BITS job in error handler: {cancelEx.Message}");                   
                }

                // Set before the flag so the saved state carries this exception's HRESULT.
                BitsStateManager.Hresult = ex.HResult;
                BitsStateManager.IsBitsAvailable = false;
                LogUtil.Logger.Error($"Exception while handling BITS result, e:{ex.Message}");
                _responseStatus = DownloadStatus.Failed;
            }
        }
        
        /// <summary>
        /// Unlike CancelDownload, a throw from the callback's Cancel is not caught here and reaches
        /// StartDownload's catch.
        /// </summary>
        private void TimeoutCancelDownload()
        {
            try
            {
                job?.Cancel();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("Exception occurred while cancelling BITS job: " + ex.Message);
            }
            bitsCallback?.Cancel();
        }

        /// <summary>
        /// Cancels every job, across all users, whose display name starts with DisplayNamePrefix;
        /// the first exception stops the scan and is only logged, so later jobs may be left in
        /// place.
        /// </summary>
        public static void ClearAllJobs()
        {
            try
            {
                foreach (var job in BITS.Enumerate(ManagerInstance.EnumJobs(BG_JOB_ENUM.BG_JOB_ENUM_ALL_USERS)))
                {
                    if (job != null)
                    {
                        var name = job.GetDisplayName();
                        if (name != null && name.StartsWith(DisplayNamePrefix))
                        {
                            job.Cancel();
                        }
                    }
                }
            }
            catch
            {
                LogUtil.Logger.Warn("Exception occurred while clearing BITS jobs.");
            }
        }
    }
}
