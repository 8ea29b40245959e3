/*
 * Drives an update SDK through a search or a download-and-install run and turns its polled task
 * progress into percentage callbacks for a plugin. Each Start method starts a background reporter
 * task, makes a blocking SDK call, then cancels that reporter through its CancellationTokenSource
 * and awaits it before sending a final completion report. The reporters poll the SDK's current
 * task event, follow changes of group process to pick the step or action, and forward only rising
 * percentages. A lock-guarded status lets Stop cancel at once between critical phases but only
 * record the request while one runs; the Start methods check it after each SDK call, and
 * exceptions are mapped to ResultStatus values.
 */
using System;
using System.Threading;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rendavan.Beans;
using Rendavan.Environment;
using Telrevex.FileDownloader;
using Logger = Evritra.VantageService.Utilities.LogUtil.Logger;

namespace Rendavan.Logic
{
    /// <summary>
    /// One instance serves one run. The constructor chosen fixes the ProgressType that
    /// TerminateCurrentThread switches on, and the status, result and percentage fields carry over
    /// between the Start calls made on the same instance.
    /// </summary>
    public class ProgressThread
    {
        #region Enums

        /// <summary>
        /// Selects which token sources TerminateCurrentThread cancels; INSTALLDEFERRED cancels
        /// none, and neither constructor here sets it.
        /// </summary>
        public enum ProgressType
        {
            SEARCH,
            INSTALL,
            INSTALLDEFERRED
        };

        /// <summary>
        /// Members without an explicit value count up from SUCCESS = 0 to DEFER = 26. The aliases
        /// below reuse those numbers, so INDY_OK and SUCCESS are the same value and compare equal,
        /// and Enum.ToString on such a value may give either name.
        /// </summary>
        public enum ResultStatus
        {
            SUCCESS,
            FAILURE,
            UP_TO_DATE,
            EGATER_EXCEPTION,
            GATHERING_USERINFO_EXCEPTION,
            CERTIFICATE_VALIDATION_EXCEPTION,
            DOWNLOAD_EXCEPTION,
            CONNECT_EXCEPTION,
            NOT_ENOUGHDISKSPACE,
            PROXY_AUTHENTICATION_EXCEPTION,
            PROXY_CONNECTION_EXCEPTION,
            AUTOSCRIPT_EVALUATION_EXCEPTION,
            LOCALREPOSITORY_CONNECTION_FAILURE_EXCEPTION,
            LOCALREPOSITORY_DATABASE_EXCEPTION,
            NETWORK_INTERRUPTED_EXCEPTION,
            HELPCENTER_INVALID_SERVER_EXCEPTION,
            CATALOG_NOT_FOUND_EXCEPTION,
            CATALOG_CRC_ERROR_EXCEPTION,
            CATALOG_ERROR_EXCEPTION,
            FILE_NOT_FOUND_EXCEPTION,
            UNKNOWN_EXCEPTION,
            INSTANCE_ISRUNNING,
            CATALOG_DESC_NOT_FOUND_EXCEPTION,
            CATALOG_DESC_EMPTY_EXCEPTION,
            CANCEL,
            CANCELING,
            DEFER,

            // Names the System Update add-in (049) gives these states.
            Success = SUCCESS,
            INDY_OK = SUCCESS,
            NO_UPDATES_AVAILABLE = UP_TO_DATE,
            NO_UPDATES = UP_TO_DATE,
            SUMODE_NO_UPDATES_AVAILABLE = UP_TO_DATE,
            GENERAL_ERROR = FAILURE,
            INDY_GENERAL_EXCEPTION = UNKNOWN_EXCEPTION,
            CALL_IS_TASK_RUNNING = INSTANCE_ISRUNNING,
            CheckUpdateCanceling = CANCELING,
            Defer = DEFER,

            // States only the add-in reports.
            SUMODE_NO_CONTRACT_FOUND_MATCH = 100,
            SUMODE_FAILED_CONNECT_RCS_SERVER = 101,
            ABORT = 102,
            CheckSubprocessError = 103,
            InsufficientBatteryPower = 104,
            DownloadAndInstallCanceled = 105,
            LastCheckForUpdatesCanceled = 106,
            UnexpectedFailure = 107
        }

        /// <summary>
        /// States of the cancel handshake kept by SetThreadStatus: SafeClose lets Stop cancel at
        /// once, CriticalProcessRunning makes a cancel wait, CancelingCriticalProcess records such
        /// a waiting cancel, CancelSuccessful an immediate one, and ProcessFinishedAlready a
        /// completed SDK call.
        /// </summary>
        public enum ThreadStatus
        {
            SafeClose,
            CriticalProcessRunning,
            CancelingCriticalProcess,
            CancelSuccessful,
            ProcessFinishedAlready,
            Canceled
        };
        #endregion

        #region Attributes

        #region our variables

        /// <summary>
        /// The first two sources stop the hello and search reporters, the third the install
        /// reporter. Each is replaced by a new source right before its reporter starts, and
        /// canceling one ends only that reporter task, not the SDK work.
        /// </summary>
        private CancellationTokenSource _cancelHelloProcess;
        private CancellationTokenSource _cancelListProcess;
        private CancellationTokenSource _cancelDownloadInstallProcess;
        /// <summary>
        /// Loop flag shared by both reporter loops and StartSearch; a reporter ends when it sets
        /// this true after seeing full progress, or when its token is canceled.
        /// </summary>
        private bool processfinished = true;
        /// <summary>
        /// Changed through SetThreadStatus, apart from the direct resets to ProcessFinishedAlready
        /// in the install methods; the install constructor leaves it at the enum default SafeClose.
        /// </summary>
        private ThreadStatus threadstatus;
        private ProgressType progresstype;
        /// <summary>
        /// Lock object that makes each check-and-change in SetThreadStatus atomic against a Stop
        /// arriving from another thread.
        /// </summary>
        private readonly object safeclose = new object();

        /// <summary>
        /// One shared SDK instance; every blocking call and every progress poll in this class goes
        /// through it.
        /// </summary>
        private readonly Rendavan.Sdk.SuSdk sdk = Rendavan.Sdk.SuSdk.Instance;

        /// <summary>
        /// Starts as FAILURE and is overwritten by the search outcome or by HandleResultStatus; a
        /// successful install run leaves it unchanged.
        /// </summary>
        private ResultStatus result = ResultStatus.FAILURE;

        /// <summary>
        /// Set by some HandleResultStatus branches and by Stop; branches that do not set it keep
        /// the earlier message, which LogPhaseInfo then records with the new result.
        /// </summary>
        private string _exceptionMessage = string.Empty;

        /// <summary>
        /// System properties returned by the first blocking call in StartSearch.
        /// </summary>
        private Rendavan.Beans.SystemProperties properties;
        /// <summary>
        /// Result of the last SDK call: applicable updates after a search, minus hidden packages,
        /// or the updates returned by the download or install calls.
        /// </summary>
        private Rendavan.Beans.Update[] updatedetails;
        /// <summary>
        /// While true the reporters keep polling but skip search and download reports; install
        /// reports are not gated by it.
        /// </summary>
        private bool pausing = false;
        /// <summary>
        /// Counts group-process changes across the hello and search reporters and the install run
        /// of this instance; ReportProgress reads its values 1 and 3 to choose the search step.
        /// </summary>
        private int currentstep = 0;

        #region Enums used for progress reporting
        /// <summary>
        /// Share of the search bar given to the hello phase and the start of the search phase:
        /// factor 0.15 of 100 is 15, so hello covers 0 to 15 and search, with factor 0.85, 15
        /// upward.
        /// </summary>
        private const int hellomax = 15;
        /// <summary>
        /// Full-scale progress value; also used as the 100 ms wait while polling for the SDK task
        /// to start, and as the final download percentage.
        /// </summary>
        private const int taskmax = 100;
        #endregion

        #endregion

        #region for callback of SearchProgress
        /// <summary>
        /// Search callback; null in instances made by the install constructor, and
        /// ReportSearchProgress checks for that before calling.
        /// </summary>
        pluginsearchprogressDelegate _pluginsearchprogressdelegate;

        /// <summary>
        /// Step sent with every search report; ReportProgress moves it forward as group processes
        /// change.
        /// </summary>
        private CURRENT_STEP_TYPE plugincurrentstep = CURRENT_STEP_TYPE.SearchInformation;
        #endregion

        #region for callback of DownloadInstallProgress
        /// <summary>
        /// Download & Install plugin callback
        /// </summary>
        plugindownloadandinstallprogressDelegate _plugindownloadandinstallprogressDelegate;

        /// <summary>
        /// the details of search results
        /// </summary>
        Rendavan.Beans.Update[] DownloadAndInstallUpdates = null;

        /// <summary>
        /// the details of search results
        /// </summary>
        Rendavan.Beans.Update[] OnlyDownloadUpdates = null;

        /// <summary>
        /// the details of search results
        /// </summary>
        private Rendavan.Beans.Update[] OnlyInstallUpdates;

        /// <summary>
        /// Current Action type
        /// </summary>
        private CURRENT_ACTION_TYPE currentactiontype = CURRENT_ACTION_TYPE.Download;

        /// <summary>
        /// Values of the last install event, kept so SetInstallAndDownloadStepsToDone can send the
        /// InstallComplete report after the reporter has already been canceled.
        /// </summary>
        private Int32 CurrentUpdateInstalledBackUp = 0;
        private Int32 TotalUpdatesToInstallBackUp = 0;
        private string LastCurrentDescriptionInstallingBackUp = string.Empty;

        /// <summary>
        /// Highest percentage reported so far for each kind; a report goes out only when the value
        /// rises, and they are never reset, so reports from one instance never go backwards.
        /// </summary>
        private int _currentSearchPercentage = 0;
        private int _currentDownloadPercentage = 0;
        private int _currentInstallPercentage = 0;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for Search
        /// </summary>
        public ProgressThread(pluginsearchprogressDelegate pluginsearchprogressDelegate)
        {
            // Starting in CriticalProcessRunning means a Stop during the system-properties call
            // only becomes CancelingCriticalProcess, which StartSearch checks once that call
            // returns.
            this._pluginsearchprogressdelegate = pluginsearchprogressDelegate;
            this.progresstype = ProgressType.SEARCH;
            this.threadstatus = ThreadStatus.CriticalProcessRunning;
        }

        /// <summary>
        /// Constructor for Install
        /// </summary>
        public ProgressThread(Rendavan.Beans.Update[] DownloadAndInstallUpdates, Rendavan.Beans.Update[] OnlyDownloadUpdates, plugindownloadandinstallprogressDelegate plugindownloadandinstallprogressDelegate)
        {
            this.DownloadAndInstallUpdates = DownloadAndInstallUpdates;
            this.OnlyDownloadUpdates = OnlyDownloadUpdates;
            this._plugindownloadandinstallprogressDelegate = plugindownloadandinstallprogressDelegate;
            // No thread status is set here, so it stays SafeClose until the installer group begins
            // and a Stop before then cancels at once.
            this.progresstype = ProgressType.INSTALL;
        }

        #endregion

        #region Public methods

        #region Search

        /// <summary>
        /// To start search
        /// </summary>
        public async Task<ResultStatus> StartSearch(Telrevex.Util.Enum.ExecuteType executeType, bool isCmdNeedFilter)
        {
            // Runs in two phases, each pairing a reporter task with a blocking SDK call: the
            // reporter polls on the thread pool while the SDK call blocks this thread, then
            // TerminateCurrentThread cancels the reporter and it is awaited.
            Logger.Info("Reporting progress for the Search");
            bool continuesearch = false;

            //report progress of hello process
            _cancelHelloProcess = new CancellationTokenSource();
            // Started before the blocking call so it can wait for the SDK task to appear;
            // ReportHelloProgress swallows its cancellation, so awaiting it later does not throw.
            Task reportHelloProgress = ReportHelloProgress(_cancelHelloProcess.Token);

            try
            {
                //start hello process
                properties = sdk.GetSystemProperties();
                // Cancels the hello reporter once the SDK call has returned; without it the await
                // below would wait for a reporter that may never see full progress.
                TerminateCurrentThread();

                // Waiting here means no hello report can arrive after the search phase begins
                // reporting.
                await reportHelloProgress;
                // SafeClose is not applied if Stop already turned the status into
                // CancelingCriticalProcess, so the next check sees the pending cancel.
                SetThreadStatus(ThreadStatus.SafeClose);
                if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    // A cancel requested during the critical first phase ends the search here with
                    // SUCCESS, before any update list is requested.
                    result = ResultStatus.SUCCESS;
                    return result;
                }

                continuesearch = true;
            }
            catch (System.Exception exp)
            {
                TerminateCurrentThread();
                HandleResultStatus(exp);
                // A RestartNeededException does not return here; it falls through with
                // continuesearch false to the final cancel check, keeping the result
                // HandleResultStatus set.
                if (!(exp is Rendavan.Engine.Process.RestartNeededException))
                {
                    // A cancel made while in SafeClose counts as a successful end rather than an
                    // error.
                    if (this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                    {
                        result = ResultStatus.SUCCESS;
                    }
                    return result;
                }
            }

            if (continuesearch == true)
            {
                // Reset before the search reporter starts so its loop runs.
                processfinished = false;
                // If Stop ran between the phases the status is CancelSuccessful and the update
                // list is never requested.
                if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                {
                    _cancelListProcess = new CancellationTokenSource();
                    Task reportSearchProgress = ReportSearchProgress(_cancelListProcess.Token);
                    try
                    {
                        // HandleResultStatus is handed to the SDK as its error-message callback,
                        // so errors the SDK reports without throwing can still set result and the
                        // message.
                        updatedetails = sdk.GetApplicableUpdates(null, new Rendavan.Sdk.showErrMsgDelegate(HandleResultStatus), executeType, isCmdNeedFilter);
                        // Marked finished before the reporter is canceled; SetThreadStatus keeps a
                        // CancelSuccessful or CancelingCriticalProcess status instead.
                        SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                        TerminateCurrentThread();
                        await reportSearchProgress;
                        // The loop caps its own reports at 98, so this sends the 100 percent
                        // SearchComplete report.
                        SetStepsToDone();
                    }
                    catch (System.Exception exp)
                    {
                        TerminateCurrentThread();
                        // An exception after a successful Stop is taken as the cancel itself and
                        // reported as SUCCESS rather than mapped.
                        if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                        {
                            HandleResultStatus(exp);
                            Logger.Info(String.Format("Exception while handling StartSearch.exception info:{0}", exp.ToString()));
                        }
                        else
                        {
                            result = ResultStatus.SUCCESS;
                        }
                        // A user cancel raised by the SDK also ends as SUCCESS, overriding what
                        // HandleResultStatus set.
                        if (exp is Rendavan.Engine.UserCancelException)
                        {
                            result = ResultStatus.SUCCESS;
                        }
                        // Every exception path of the search phase returns here, skipping the
                        // session-id reset below even after a cancel.
                        return result;
                    }
                    if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                    {
                        // remove hided driver package
                        this.updatedetails = this.updatedetails?.ToList().FindAll(u => u.Package.Hide == false).ToArray();
                        // For example three updates that all have Hide set leave an empty array
                        // and the result UP_TO_DATE.
                        if (this.updatedetails == null || this.updatedetails.Length == 0)
                        {
                            result = ResultStatus.UP_TO_DATE;
                        }
                        else
                        {
                            result = ResultStatus.SUCCESS;
                        }
                    }
                }
            }
            // A run that ends in CancelSuccessful clears the stored task session id and reports
            // SUCCESS, replacing an earlier UP_TO_DATE or error result.
            if (this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
            {
                Rendavan.Engine.UpateTaskListDataBase.Instance.SetUpdateTaskSessionId(0);
                result = ResultStatus.SUCCESS;
            }
            return result;
        }

        /// <summary>
        /// set all search steps to done
        /// </summary>
        private void SetStepsToDone()
        {
            // Uses the step last chosen by ReportProgress together with the full value 100.
            ReportSearchProgress(SEARCH_STATUS_TYPE.SearchComplete, this.plugincurrentstep, taskmax);
        }


        /// <summary>
        /// Report hello process progress
        /// </summary>
        private async Task ReportHelloProgress(CancellationToken cancellationToken)
        {
            // Runs the loop on the thread pool so it keeps polling while the caller's thread is
            // blocked in the SDK; the empty catch absorbs the OperationCanceledException raised
            // when TerminateCurrentThread cancels it, and any other exception as well.
            await Task.Run(async () => {
                try
                {
                    await ReportProgress(0, 0.15f, cancellationToken);
                }
                catch { }
            });
        }

        /// <summary>
        /// Report search progress
        /// </summary>
        private async Task ReportSearchProgress(CancellationToken cancellationToken)
        {
            // Same pattern for the search phase, mapping SDK progress onto the bar from 15 upward.
            await Task.Run(async () => {
                try
                {
                    await ReportProgress(hellomax, 0.85f, cancellationToken);
                }
                catch { }
            });
        }

        /// <summary>
        /// Report progress of a specified task
        /// </summary>
        private async Task ReportProgress(int initial, float factor, CancellationToken cancellationToken)
        {
            // Polls until the SDK task starts, then every 200 ms reads its progress until it
            // reaches 100 or the token is canceled; the repeated ThrowIfCancellationRequested
            // calls let a cancel end it between SDK calls.
            Int32 current = 0;
            Int32 maxprogress = taskmax;
            processfinished = false;

            // The first event whose group name differs from "x" counts as a change and advances
            // currentstep.
            string processname = "x";
            Rendavan.Sdk.Event.TaskEvent taskprogressevent = null;

            // Only cancellation ends this wait if the SDK task never starts.
            while (!sdk.IsTaskRunning())
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(taskmax);
            }

            cancellationToken.ThrowIfCancellationRequested();
            while (!processfinished)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (sdk.IsTaskRunning())
                {
                    taskprogressevent = sdk.getCurrentTaskProgress();
                    // currentstep rises once per new group name and is shared with the hello
                    // phase, so the chosen step depends on the whole sequence of groups seen.
                    if (!processname.Equals(taskprogressevent.Event.GroupProcessName))
                    {

                        processname = taskprogressevent.Event.GroupProcessName;
                        currentstep++;
                        // Trace: the hello phase sees "HelloGroup" first, so currentstep goes 1
                        // then 2 and the step is SearchAgentPackage; the next new group in the
                        // search phase makes it 3 and selects DownloadPackageInfo; a later
                        // "RecognizerGroup" selects ProcessPackageInfo.
                        if (this.currentstep == 1 && processname.Equals("HelloGroup"))
                        {
                            plugincurrentstep = CURRENT_STEP_TYPE.SearchAgentPackage;
                            currentstep++;
                        }
                        if (3 == this.currentstep)
                        {
                            plugincurrentstep = CURRENT_STEP_TYPE.DownloadPackageInfo;
                        }
                        else if (processname.Equals("RecognizerGroup"))
                        {
                            plugincurrentstep = CURRENT_STEP_TYPE.ProcessPackageInfo;
                        }

                    }
                    // Uses the event's own Progress, not the inner Event.Progress that the install
                    // loop reads.
                    int maxtask = taskprogressevent.Progress;
                    current = maxtask;
                }
                else
                    current = maxprogress; //closed if no process is running in the SDK

                cancellationToken.ThrowIfCancellationRequested();
                // Reaching 100 ends the loop after this pass; otherwise it waits 200 ms before
                // polling again.
                if (current >= maxprogress)
                { //stop when max progress for this subprocess is reached
                    processfinished = true;
                }
                else
                {
                    await Task.Delay(200);
                }

                // Values above 100 are pulled down to 99 before scaling.
                if (current > maxprogress)
                {
                    current = maxprogress - 1;
                }

                cancellationToken.ThrowIfCancellationRequested();
                if (false == this.pausing)
                {
                    // Example in the search phase: current 50 gives 15 + ceil(50 * 0.85) = 15 + 43
                    // = 58; in the hello phase the same 50 gives 0 + ceil(50 * 0.15) = 8.
                    int currentpercentage = initial + (int)Math.Ceiling(current * factor);
                    // Raised to at least 1 so the first report is never 0.
                    if (currentpercentage < 1)
                    {
                        currentpercentage = 1;
                    }

                    // Anything at 99 or more is sent as 98, so the loop itself never reports
                    // completion; for example 15 + 85 = 100 becomes 98, and SetStepsToDone sends
                    // 100 later.
                    int percentage = currentpercentage >= maxprogress - 1 ? maxprogress - 2 : currentpercentage;
                    // Only rising values are reported, so a group whose progress starts again from
                    // 0 produces no report until it passes the last value sent.
                    if (this._currentSearchPercentage < percentage)
                    {
                        this._currentSearchPercentage = percentage;
                        ReportSearchProgress(SEARCH_STATUS_TYPE.Searching, plugincurrentstep, this._currentSearchPercentage);
                    }
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        #endregion

        #region Install

        /// <summary>
        /// To Download and Install
        /// </summary>
        public async Task StartDownloadAndInstall()
        {
            // One combined download-and-install SDK call watched by one reporter; nothing is
            // returned, so callers read Result, UpdateDetails and ThreadStatusType afterwards.
            Logger.Info("Reporting progress for the Install");
            currentstep++;
            _cancelDownloadInstallProcess = new CancellationTokenSource();
            Task reportInstallProgressTask = this.ReportInstallProgress(this._cancelDownloadInstallProcess.Token);

            try
            {
                // Blocks until the SDK has downloaded and installed; OnDownloadDelegate is handed
                // over as the downloader callback.
                updatedetails = sdk.InstallUpdates(DownloadAndInstallUpdates, OnlyDownloadUpdates, new Telrevex.FileDownloader.downloadingDelegate(OnDownloadDelegate));
                TerminateCurrentThread();

                // Waiting for the canceled reporter's last pass means no reporter callback can
                // follow the completion report.
                await reportInstallProgressTask;
                SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                // A cancel requested while the installer group ran is not carried out; once the
                // call returns the status is forced to ProcessFinishedAlready so the completion
                // report below still goes out.
                if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    this.threadstatus = ThreadStatus.ProcessFinishedAlready;
                }
                // Sends InstallComplete only if the last install event showed every update
                // installed.
                SetInstallAndDownloadStepsToDone();
            }
            catch (System.Exception exp)
            {
                TerminateCurrentThread();
                // After an immediate cancel the exception is not mapped, so result keeps its
                // earlier value.
                if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                {
                    HandleResultStatus(exp);
                }
            }
        }

        /// <summary>
        /// Start to download and install packages with confirmation
        /// </summary>
        /// <param name="confirmInstall"></param>
        public async Task<bool> StartDownloadAndInstallWithConfirmation(Func<Rendavan.Beans.Update[], bool> confirmInstall)
        {
            // Splits the run into a download call and a separate install call with confirmInstall
            // between them; it returns whatever the callback answered, and false if the callback
            // was never reached.
            currentstep++;
            bool continueToInstall = false;
            try
            {
                Logger.Info("Reporting the downloading progress");
                this._cancelDownloadInstallProcess = new CancellationTokenSource();
                Task reportInstallProgressTask = this.ReportInstallProgress(this._cancelDownloadInstallProcess.Token);
                // Blocks for the download only while the reporter forwards download percentages.
                this.updatedetails = this.sdk.DownloadUpdates(DownloadAndInstallUpdates, OnlyDownloadUpdates, new Telrevex.FileDownloader.downloadingDelegate(this.OnDownloadDelegate));
                TerminateCurrentThread();

                await reportInstallProgressTask;
                // Sends one more download report at 100 after the reporter stopped; OnDownload
                // only sends it if the SDK still has a download event and the run is not paused.
                this.OnDownload(taskmax);

                // Nothing downloaded means nothing to confirm, and the run ends as finished
                // without asking.
                if (this.updatedetails == null || this.updatedetails.Length == 0)
                {
                    SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                }
                else
                {
                    //get the confirmation to continue to install
                    Logger.Info("Asking for confirmation to continue to install");
                    if (confirmInstall == null)
                    {
                        // Thrown into the catch below, which only logs it, so the method returns
                        // false and result is unchanged.
                        throw new Exception("No call back to confirm the install");
                    }
                    // The callback receives the updates the download step returned and decides
                    // whether to install them.
                    continueToInstall = confirmInstall(this.updatedetails);
                    if (continueToInstall)
                    {
                        Logger.Info("Reporting the installing progress");
                        // A fresh source replaces the one canceled after the download, so
                        // TerminateCurrentThread can stop this second reporter.
                        this._cancelDownloadInstallProcess = new CancellationTokenSource();
                        Task reportInstallProgressTask2 = this.ReportInstallProgress(this._cancelDownloadInstallProcess.Token);
                        // Installs the downloaded updates; updatedetails is replaced by what this
                        // call returns.
                        this.updatedetails = this.sdk.ContinueToInstallUpdates(this.updatedetails);
                        TerminateCurrentThread();

                        await reportInstallProgressTask2;
                        SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                        if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                        {
                            this.threadstatus = ThreadStatus.ProcessFinishedAlready;
                        }
                        this.SetInstallAndDownloadStepsToDone();
                    }
                    else
                    {
                        // Declining skips the install call and marks the run finished.
                        SetThreadStatus(ThreadStatus.ProcessFinishedAlready);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here are only logged: HandleResultStatus is not called, so Result and
                // ExceptionMessage keep their previous values.
                Logger.Error("Exception: " + e.Message);
                TerminateCurrentThread();
            }

            return continueToInstall;
        }

        /// <summary>
        /// Set both steps to done
        /// </summary>
        private void SetInstallAndDownloadStepsToDone()
        {
            // Both conditions are needed: a canceled or still-canceling run gets no
            // InstallComplete report, and neither does one whose last install event showed fewer
            // installed than total; 3 of 3 sends it, 2 of 3 does not.
            if (this.threadstatus.Equals(ThreadStatus.ProcessFinishedAlready) && this.CurrentUpdateInstalledBackUp == this.TotalUpdatesToInstallBackUp)
            {
                ReportInstallProgress(INSTALL_STATUS_TYPE.InstallComplete, LastCurrentDescriptionInstallingBackUp, CurrentUpdateInstalledBackUp, TotalUpdatesToInstallBackUp, taskmax);
            }
        }

        /// <summary>
        /// Report install progress thread
        /// </summary>
        private async Task ReportInstallProgress(CancellationToken cancellationToken)
        {
            // Initial 0 and factor 1 map SDK progress one to one onto the reported percentage.
            await Task.Run(async () => {
                try
                {
                    await ReportInstallationProgress(0, 1, cancellationToken);
                }
                catch { }
            });
        }

        /// <summary>
        /// Report progress of a specified task
        /// </summary>
        private async Task ReportInstallationProgress(int initial, float factor, CancellationToken cancellationToken)
        {
            // Like ReportProgress but polls every 500 ms, follows whether the running group
            // downloads or installs, and sends download or install reports depending on which
            // inner event is present.
            Int32 current = 0;
            Int32 maxprogress = taskmax;

            // Resets the shared flag so a value left true by an earlier phase does not end this
            // loop at once.
            processfinished = false;
            string processname = "x";

            Rendavan.Sdk.Event.TaskEvent taskprogressevent = null;

            while (!sdk.IsTaskRunning())
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(taskmax);
            }

            cancellationToken.ThrowIfCancellationRequested();
            while (!processfinished)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (sdk.IsTaskRunning())
                {
                    taskprogressevent = sdk.getCurrentTaskProgress();

                    if (!processname.Equals(taskprogressevent.Event.GroupProcessName))
                    {

                        processname = taskprogressevent.Event.GroupProcessName;
                        currentstep++;
                        // Group names choose the action type; the installer group also starts the
                        // critical phase below.
                        if (processname.Equals("DownloaderGroup"))
                        {
                            currentactiontype = CURRENT_ACTION_TYPE.Download;
                        }
                        else if (processname.Equals("InstallerGroup"))
                        {
                            try
                            {
                                // After a resume from sleep during an install, the installer phase
                                // waits until 120 seconds have passed since the resume. Example:
                                // resumed 45.3 seconds ago gives (int)(74.7) = 74, so a 74000 ms
                                // delay.
                                if (EnvironmentManager.Instance.IsSystemResume && EnvironmentManager.Instance.IsSuspendWhenInstall)
                                {
                                    Logger.Info("progrssthread: to sleep");
                                    TimeSpan sleepTime = DateTime.Now.Subtract(EnvironmentManager.Instance.ResumeDateTime);
                                    Logger.Info("progrssthread:elapsedTimeSpan.TotalSeconds:" + sleepTime.TotalSeconds);
                                    if (sleepTime.TotalSeconds < 120)
                                        await Task.Delay((int)(120 - sleepTime.TotalSeconds) * 1000);
                                    Logger.Info("progrssthread: end sleep");
                                    // Clearing both flags makes this wait happen at most once per
                                    // resume.
                                    EnvironmentManager.Instance.IsSystemResume = false;
                                    EnvironmentManager.Instance.IsSuspendWhenInstall = false;
                                }
                            }
                            catch (Exception e)
                            {
                                // Errors while reading the resume state are logged and the install
                                // phase goes on without waiting.
                                Logger.Error("Exception in Checking for resume time delay:" + e.Message);
                            }
                            // From here a Stop only records CancelingCriticalProcess, unless a
                            // cancel has already succeeded.
                            SetThreadStatus(ThreadStatus.CriticalProcessRunning);
                            currentactiontype = CURRENT_ACTION_TYPE.Install;
                        }
                    }

                    // Reads the inner event's progress and raises negative values to 0.
                    current = taskprogressevent.Event.Progress;
                    if (current < 0)
                    {
                        current = 0;
                    }
                }
                else
                    current = maxprogress; //closed if no process is running in the SDK ;

                cancellationToken.ThrowIfCancellationRequested();
                // If the SDK task stops before the first read, no event exists and the reporter
                // returns.
                if (taskprogressevent == null)
                {
                    return;
                }
                // The stop test uses the outer event's Progress, not current; once the SDK task
                // has ended, the last event seen decides whether the loop stops.
                if (taskprogressevent.Progress >= maxprogress)
                { //stop when max progress for this subprocess is reached
                    processfinished = true;
                }
                else
                {
                    await Task.Delay(500);
                }

                if (current > maxprogress)
                {
                    current = maxprogress - 1;
                }

                cancellationToken.ThrowIfCancellationRequested();
                // Download reports need a download event and no pause; otherwise an install event,
                // paused or not, updates the saved values and may send an install report.
                if (taskprogressevent.Event.DownloadEvent != null && !pausing)
                {
                    // With initial 0 and factor 1, current 37 reports 37.
                    int currentpercentage = initial + (int)Math.Ceiling((current * factor));
                    if (this._currentDownloadPercentage < currentpercentage)
                    {
                        this._currentDownloadPercentage = currentpercentage;
                        // OnDownload reads the SDK event again for the byte counts, so those may
                        // be newer than the percentage.
                        OnDownload(this._currentDownloadPercentage);
                    }
                }
                else if (taskprogressevent.Event.InstallEvent != null)
                {
                    // Saved on every install event, even when no report goes out, so the final
                    // InstallComplete check uses the latest counts.
                    LastCurrentDescriptionInstallingBackUp = taskprogressevent.Event.InstallEvent.CurrentDescriptionInstalling;
                    CurrentUpdateInstalledBackUp = taskprogressevent.Event.InstallEvent.CurrentUpdateInstalled;
                    TotalUpdatesToInstallBackUp = taskprogressevent.Event.InstallEvent.TotalUpdatesToInstall;

                    // Compares against the raw current; if install progress drops, for example
                    // from 80 back to 10, nothing is sent until it passes 80.
                    if (this._currentInstallPercentage < current)
                    {
                        this._currentInstallPercentage = current;
                        ReportInstallProgress(INSTALL_STATUS_TYPE.Installing,
                            taskprogressevent.Event.InstallEvent.CurrentDescriptionInstalling,
                            taskprogressevent.Event.InstallEvent.CurrentUpdateInstalled,
                            taskprogressevent.Event.InstallEvent.TotalUpdatesToInstall,
                            this._currentInstallPercentage);
                    }
                }
                cancellationToken.ThrowIfCancellationRequested();
            }
            cancellationToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Called when is downloading
        /// </summary>
        /// <param name="val"></param>
        private void OnDownload(int val)
        {
            // Builds a download report from a fresh SDK event and the given percentage; nothing is
            // sent if there is no event, no download event, or the run is paused.
            Rendavan.Sdk.Event.TaskEvent ev = sdk.getCurrentTaskProgress();
            if (ev != null)
            {
                if (ev.Event.DownloadEvent != null && !pausing)
                {
                    DOWNLOAD_STATUS_TYPE status = DOWNLOAD_STATUS_TYPE.Downloading;

                    // DownloadComplete when the byte counts match, for example 5000 of 5000; 0 of
                    // 0 also counts as complete.
                    if (ev.Event.DownloadEvent.BytesDownloaded == ev.Event.DownloadEvent.TotalBytesToDownload)
                    {
                        status = DOWNLOAD_STATUS_TYPE.DownloadComplete;
                    }
                    this.ReportDownloadProgress(status, ev.Event.DownloadEvent.BytesDownloaded, ev.Event.DownloadEvent.TotalBytesToDownload, val, ev.Event.DownloadEvent.TotalUpdatesToDownload);
                }
            }
        }

        /// <summary>
        /// Receives the downloader's size callback without acting on it; reports come from the
        /// polling loop.
        /// </summary>
        private void OnDownloadDelegate(long size)
        {

        }

        #endregion

        #region properties

        /// <summary>
        /// Getter for reader of new updates
        /// </summary>
        public Rendavan.Beans.Update[] UpdateDetails
        {
            // Null until an SDK call has set it; after a search it excludes hidden packages.
            get { return updatedetails; }
        }

        /// <summary>
        /// Getter for reader of the status result of the search
        /// </summary>
        public ResultStatus Result
        {
            // Read after a Start method finishes; StartSearch also returns the same value.
            get { return result; }
        }

        /// <summary>
        /// May hold a message from an earlier error, or "User cancelled" after Stop.
        /// </summary>
        public string ExceptionMessage
        {
            get { return _exceptionMessage; }
        }

        /// <summary>
        /// Lets callers see whether a Stop is still pending (CancelingCriticalProcess) or already
        /// done.
        /// </summary>
        public ThreadStatus ThreadStatusType
        {
            get { return threadstatus; }
        }
        #endregion

        #region Report plugin callback delegate

        #region Search delegete

        /// <summary>
        /// Report callback
        /// </summary>
        private void ReportSearchProgress(SEARCH_STATUS_TYPE SearchStatus, CURRENT_STEP_TYPE CurrentStep, int Percentage)
        {
            // Packs the values into a new SEARCH_PROGRESS_INFO and calls the search callback on
            // whichever thread reports, often a reporter's thread-pool thread.
            global::SEARCH_PROGRESS_INFO SearchProgressInfo = new global::SEARCH_PROGRESS_INFO();
            SearchProgressInfo.SearchStatus = SearchStatus;
            SearchProgressInfo.CurrentStep = CurrentStep;
            SearchProgressInfo.Percentage = Percentage;

            if (_pluginsearchprogressdelegate != null)
            {
                _pluginsearchprogressdelegate(SearchProgressInfo);
            }
        }
        #endregion

        #region Download progress delegate
        /// <summary>
        /// Report download progress
        /// </summary>
        /// <param name="DownloadStatus"></param>
        /// <param name="DownloadSize"></param>
        /// <param name="TotalSize"></param>
        /// <param name="Percentage"></param>
        /// <param name="TotalNumber"></param>
        private void ReportDownloadProgress(DOWNLOAD_STATUS_TYPE DownloadStatus, long DownloadSize, long TotalSize, int Percentage, int TotalNumber)
        {
            global::DOWNLOAD_AND_INSTALL_PROGRESS_INFO DownloadAndInstallProgressInfo = new global::DOWNLOAD_AND_INSTALL_PROGRESS_INFO();
            // Always marked as Download, whatever currentactiontype holds.
            DownloadAndInstallProgressInfo.CurrentActionType = CURRENT_ACTION_TYPE.Download;
            DownloadAndInstallProgressInfo.DownloadProgress.DownloadStatus = DownloadStatus;
            DownloadAndInstallProgressInfo.DownloadProgress.DownloadSize = DownloadSize;
            DownloadAndInstallProgressInfo.DownloadProgress.TotalSize = TotalSize;
            DownloadAndInstallProgressInfo.DownloadProgress.Percentage = Percentage;
            DownloadAndInstallProgressInfo.DownloadProgress.TotalNumber = TotalNumber;

            if (_plugindownloadandinstallprogressDelegate != null)
            {
                _plugindownloadandinstallprogressDelegate(DownloadAndInstallProgressInfo);
            }
        }
        #endregion

        #region Install progress delegate
        /// <summary>
        /// Report install progress
        /// </summary>
        /// <param name="InstallStatus"></param>
        /// <param name="PackageID"></param>
        /// <param name="DownloadNumber"></param>
        /// <param name="TotalNumber"></param>
        /// <param name="Percentage"></param>
        private void ReportInstallProgress(INSTALL_STATUS_TYPE InstallStatus, string PackageID, int DownloadNumber, int TotalNumber, int Percentage)
        {
            global::DOWNLOAD_AND_INSTALL_PROGRESS_INFO DownloadAndInstallProgressInfo = new global::DOWNLOAD_AND_INSTALL_PROGRESS_INFO();
            // Always marked as Install, whatever currentactiontype holds.
            DownloadAndInstallProgressInfo.CurrentActionType = CURRENT_ACTION_TYPE.Install;
            DownloadAndInstallProgressInfo.InstallProgress.InstallStatus = InstallStatus;
            DownloadAndInstallProgressInfo.InstallProgress.PackageID = PackageID;
            DownloadAndInstallProgressInfo.InstallProgress.DownloadNumber = DownloadNumber;
            DownloadAndInstallProgressInfo.InstallProgress.TotalNumber = TotalNumber;
            DownloadAndInstallProgressInfo.InstallProgress.Percentage = Percentage;

            // The percentage is cached in the update task database before the callback, so it is
            // stored even when no callback is set.
            Rendavan.Engine.UpateTaskListDataBase.Instance.SetCachedInstallPercent(Percentage);

            if (_plugindownloadandinstallprogressDelegate != null)
            {
                _plugindownloadandinstallprogressDelegate(DownloadAndInstallProgressInfo);
            }
        }
        #endregion

        #endregion

        #region Safe thread state methods

        /// <summary>
        /// To terminate current thread - use in return, exit and all exit or return case
        /// </summary>
        private void TerminateCurrentThread()
        {
            // Signals cancellation to the reporter tokens that exist for the run type; it only
            // stops reporters, while Stop also asks the SDK to cancel its task. Canceling an
            // already canceled source again has no further effect.
            switch (progresstype)
            {
                case ProgressType.SEARCH:
                    {
                        // During the hello phase the list source may still be null, hence each
                        // null check.
                        if (_cancelHelloProcess != null)
                        {
                            _cancelHelloProcess.Cancel();
                        }
                        if (_cancelListProcess != null)
                        {
                            _cancelListProcess.Cancel();
                        }
                    }
                    break;

                case ProgressType.INSTALL:
                    {
                        if (_cancelDownloadInstallProcess != null)
                        {
                            _cancelDownloadInstallProcess.Cancel();
                        }
                    }
                    break;

                // Deferred runs have no reporter to cancel.
                case ProgressType.INSTALLDEFERRED:
                    break;

                default: return;
            }
        }

        /// <summary>
        /// To set thread status - use after each step of the code
        /// <param name="status">Status: SafeClose, CriticalProcessRunning, CancelingCriticalProcess, CancelSuccessful, ProcesssFinishedAlready</param>
        /// <returns>ThreadStatus: SafeClose, CriticalProcessRunning, CancelingCriticalProcess, CancelSuccessful, ProcesssFinishedAlready</returns>
        /// </summary>
        private ThreadStatus SetThreadStatus(ThreadStatus status)
        {
            // Each status passed in is a request applied only from certain states; the lock keeps
            // Stop and the Start methods from interleaving these checks.
            lock (this.safeclose)
            {
                // Finished is never recorded over a cancel, so the Start methods can still see the
                // cancel afterwards.
                if (status.Equals(ThreadStatus.ProcessFinishedAlready))
                {
                    if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful) && !this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                    {
                        this.threadstatus = ThreadStatus.ProcessFinishedAlready;
                    }
                }
                else if (status.Equals(ThreadStatus.CancelSuccessful))
                {
                    // Cancel request: SafeClose cancels at once, CriticalProcessRunning becomes
                    // CancelingCriticalProcess for the running call to see later, and any other
                    // state is left unchanged.
                    if (this.threadstatus.Equals(ThreadStatus.SafeClose))
                    {
                        this.threadstatus = ThreadStatus.CancelSuccessful;
                    }
                    else if (this.threadstatus.Equals(ThreadStatus.CriticalProcessRunning))
                    {
                        this.threadstatus = ThreadStatus.CancelingCriticalProcess;
                    }
                }
                else if (status.Equals(ThreadStatus.SafeClose))
                {
                    // SafeClose does not erase a pending cancel.
                    if (!this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                    {
                        this.threadstatus = ThreadStatus.SafeClose;
                    }
                }
                else if (status.Equals(ThreadStatus.CriticalProcessRunning))
                {
                    // A critical phase cannot begin after a successful cancel.
                    if (!this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                    {
                        this.threadstatus = ThreadStatus.CriticalProcessRunning;
                    }
                }
            }
            return this.threadstatus;
        }
        #endregion

        #region HandleResult

        /// <summary>
        /// Handle exception and generate ResultStatus
        /// </summary>
        /// <param name="e"></param>
        public void HandleResultStatus(System.Exception e)
        {
            // Types are checked in order and the first match wins, so a subclass listed after its
            // base class is mapped by the base branch. Null input changes and logs nothing.
            if (e == null)
            {
                return;
            }
            if (e is Rendavan.Engine.Process.EgatherException)
            {
                this.result = ResultStatus.EGATER_EXCEPTION;
                _exceptionMessage = e.Message;
                Logger.Info("Error while executing Egather. e:" + e.Message);
            }
            else if (e is Rendavan.Engine.Process.HelloProcessException)
            {
                this.result = ResultStatus.GATHERING_USERINFO_EXCEPTION;
                _exceptionMessage = e.Message;
                Logger.Info("Error while gathering user information. e:" + e.Message);
            }
            else if (e is Telrevex.FileDownloader.CertificateValidationException)
            {
                this.result = ResultStatus.CERTIFICATE_VALIDATION_EXCEPTION;
                Logger.Info("Error establishing a trusted connection. e" + e.Message);
            }
            else if (e is Telrevex.FileDownloader.DownloadException)
            {
                //isconnected to the internet?
                bool isConnected = Rendavan.Util.Tools.IsNetworkAvailable();
                // A download failure while the network check reports offline counts as
                // NETWORK_INTERRUPTED_EXCEPTION; otherwise it is DOWNLOAD_EXCEPTION.
                if (isConnected == false)
                {
                    this.result = ResultStatus.NETWORK_INTERRUPTED_EXCEPTION;
                    _exceptionMessage = e.Message;
                    Logger.Info("Network is interrupted. e:" + e.Message);
                }
                else
                {
                    this.result = ResultStatus.DOWNLOAD_EXCEPTION;
                    _exceptionMessage = e.Message;
                    Logger.Info("Error while downloading packages. e:" + e.Message);
                }
            }
            else if (e is Telrevex.FileDownloader.ConnectException)
            {
                // This branch and several below keep the previous _exceptionMessage.
                this.result = ResultStatus.CONNECT_EXCEPTION;
                Logger.Info("Unable to connect. e:" + e.Message);
            }
            else if (e is Telrevex.FileDownloader.NotEnoughDiskSpace)
            {
                this.result = ResultStatus.NOT_ENOUGHDISKSPACE;
                Logger.Info("Not enough disk space. e:" + e.Message);
            }
            else if (e is Telrevex.ConnectionSettings.ProxyAuthenticationException)
            {
                this.result = ResultStatus.PROXY_AUTHENTICATION_EXCEPTION;
                Logger.Info("Incorrect authentication information provided. e:" + e.Message);
            }
            else if (e is Telrevex.ConnectionSettings.ProxyConnectionException)
            {
                this.result = ResultStatus.PROXY_CONNECTION_EXCEPTION;
                Logger.Info("Unable to connect to Proxy server. e:" + e.Message);
            }
            else if (e is Telrevex.ConnectionSettings.SocksConnectionException)
            {
                // SOCKS failures share PROXY_CONNECTION_EXCEPTION with proxy failures.
                this.result = ResultStatus.PROXY_CONNECTION_EXCEPTION;
                Logger.Info("Unable to connect to Socks server. e:" + e.Message);
            }
            else if (e is Telrevex.ConnectionSettings.AutoScriptEvaluationException)
            {
                this.result = ResultStatus.AUTOSCRIPT_EVALUATION_EXCEPTION;
                Logger.Info("Error evaluating autoconfiguration script. e:" + e.Message);
            }
            else if (e is Telrevex.UNC_Authenticator.ConnectionFailureException)
            {
                this.result = ResultStatus.LOCALREPOSITORY_CONNECTION_FAILURE_EXCEPTION;
                Logger.Info("Unable to connect to the local repository. e:" + e.Message);
            }
            else if (e is Telrevex.Helpcenter.LocalRepositoryIndexProcessor.LocalRepositoryDatabaseException)
            {
                this.result = ResultStatus.LOCALREPOSITORY_DATABASE_EXCEPTION;
                Logger.Info("The Local Repository database was deleted, or is corrupted. e:" + e.Message);
            }
            else if (e is Rendavan.Engine.Process.HelpCenterServiceDisableException)
            {
                // This service-disabled exception is reported as a network interruption.
                this.result = ResultStatus.NETWORK_INTERRUPTED_EXCEPTION;
                _exceptionMessage = e.Message;
                Logger.Info("Network is interrupted. e:" + e.Message);
            }
            else if (e is Telrevex.Helpcenter.Quest.NoResultsFoundException)
            {
                // No results for this system is not treated as an error: it maps to UP_TO_DATE.
                this.result = ResultStatus.UP_TO_DATE;
                Logger.Info("No results found on Quest for the current system. e:" + e.Message);
            }
            else if (e is Rendavan.Engine.Process.HelpCenterInvalidServerException)
            {
                this.result = ResultStatus.HELPCENTER_INVALID_SERVER_EXCEPTION;
                Logger.Info("Error trying to connect to an invalid Server. e" + e.Message);
            }
            else if (e is Telrevex.Helpcenter.Quest.CatalogDescNotFoundException)
            {
                this.result = ResultStatus.CATALOG_DESC_NOT_FOUND_EXCEPTION;
                _exceptionMessage = e.Message;
                Logger.Info("Failed to get Catalog descriptor. e:" + e.Message);
            }
            else if (e is Telrevex.Helpcenter.Quest.CatalogDescEmptyException)
            {
                this.result = ResultStatus.CATALOG_DESC_EMPTY_EXCEPTION;
                _exceptionMessage = e.Message;
                Logger.Info("Failed to get Catalog descriptor.e:" + e.Message);
            }
            else if (e is Telrevex.Helpcenter.Quest.CatalogNotFoundException)
            {
                this.result = ResultStatus.CATALOG_NOT_FOUND_EXCEPTION;
                _exceptionMessage = e.Message;
                Logger.Info("Failed to get Catalog file. e:" + e.Message);
            }
            else if (e is Telrevex.Helpcenter.Quest.CatalogErrorException)
            {
                // Only the exact message "CRC Match Failed" selects the CRC result and stores the
                // message; any other text gives CATALOG_ERROR_EXCEPTION.
                if (e.Message == "CRC Match Failed")
                {
                    this.result = ResultStatus.CATALOG_CRC_ERROR_EXCEPTION;
                    _exceptionMessage = e.Message;
                }
                else
                    this.result = ResultStatus.CATALOG_ERROR_EXCEPTION;
                Logger.Info("Error trying to connect to an invalid Server. e:" + e.Message);
            }
            else if (e is Rendavan.Engine.Process.PackageContentServerProtocolException)
            {
                this.result = ResultStatus.HELPCENTER_INVALID_SERVER_EXCEPTION;
                Logger.Info("Error contacting the Content Server. e" + e.Message);
            }
            else if (e is System.IO.FileNotFoundException && e.Message != null && e.Message.Contains("SocksSSLConnector.dll"))
            {
                // Only a missing file whose message names SocksSSLConnector.dll is mapped here;
                // other FileNotFoundExceptions reach the final UNKNOWN_EXCEPTION branch.
                this.result = ResultStatus.FILE_NOT_FOUND_EXCEPTION;
                Logger.Info("Unknown error was encountered. e:" + e.Message);
            }
            else if (e is System.Net.WebException)
            {
                //check firstly if it is disconnected from network
                if (Rendavan.Util.Tools.IsNetworkAvailable() == false)
                {
                    this.result = ResultStatus.NETWORK_INTERRUPTED_EXCEPTION;
                    _exceptionMessage = e.Message;
                    Logger.Info("Seems it is disconnected from network. e:" + e.Message);
                }
                else
                {
                    // With the network up, the HTTP status decides: 404 gives
                    // FILE_NOT_FOUND_EXCEPTION, anything else UNKNOWN_EXCEPTION; with no response
                    // at all, result keeps its previous value.
                    System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)((System.Net.WebException)e).Response;
                    _exceptionMessage = e.Message;
                    if (response != null)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            this.result = ResultStatus.FILE_NOT_FOUND_EXCEPTION;
                        }
                        else
                        {
                            this.result = ResultStatus.UNKNOWN_EXCEPTION;
                        }
                    }
                }
            }
            else
            {
                // Every unlisted type maps to UNKNOWN_EXCEPTION with its message.
                this.result = ResultStatus.UNKNOWN_EXCEPTION;
                _exceptionMessage = e.Message;
                Logger.Error("This exception was NOT expected. This is supposed to never be logged.e:" + e.Message);
            }
            //Log the event into the db
            Rendavan.Util.KeyProcessLogger.Instance.LogPhaseInfo(this.result, _exceptionMessage);
        }
        #endregion

        #region Stop Thread & Pause Thread
        /// <summary>
        /// To stop thread
        /// </summary>
        public ThreadStatus Stop()
        {
            // Either cancels at once or only records the request, depending on the phase; the
            // returned status tells the caller which happened.
            try
            {
                Logger.Info("Stopping progress...");
                SetThreadStatus(ThreadStatus.CancelSuccessful);
                // CancelSuccessful here means no critical phase was running, so the reporters are
                // canceled and the SDK is asked to cancel its current task.
                if (this.threadstatus.Equals(ThreadStatus.CancelSuccessful))
                {
                    Logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
                    this._exceptionMessage = "User cancelled";
                    TerminateCurrentThread();
                    sdk.CancelCurrentTask();
                }
                else if (this.threadstatus.Equals(ThreadStatus.CancelingCriticalProcess))
                {
                    // Nothing is canceled yet. StartSearch sees CancelingCriticalProcess after its
                    // first call and ends with SUCCESS, while the install methods let the install
                    // finish and mark it ProcessFinishedAlready.
                    Logger.Info("Critical process is running... waiting until this process finishes...");
                    this._exceptionMessage = "User cancelled";
                }
            }
            catch (System.Exception)
            {

            }
            // Exceptions while canceling are swallowed, so the caller always gets a status back.
            return this.threadstatus;
        }

        /// <summary>
        /// To pause thread
        /// </summary>
        public bool Pause(bool bPause)
        {
            // The pausing flag changes only if the SDK accepts the request; the reporter loops
            // read it to hold back search and download reports. Returns whether the SDK accepted.
            bool bResult = false;
            bool oldbPause = this.pausing;
            if(sdk.PauseCurrentTask(bPause))
            {
                lock(this) 
                { 
                    this.pausing = bPause;
                }
                Logger.Info("Progress stopped successfully! Terminating threads and canceling task (SDK)...");
                bResult = true;
            }
            else
            {
                lock(this) 
                { 
                    // On refusal the old value is written back, leaving pausing as it was.
                    this.pausing = oldbPause;
                }
            }
            return bResult;
        }
        #endregion

        #endregion methods
    }
}
