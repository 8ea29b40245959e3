/*
 * Runs an ordered list of processes against one shared session and turns their progress into a
 * task-level percentage. StartExecution calls PreTask, Start and PostTask. Start gives the same
 * Session object to each process, runs its PreProcess, Start and PostProcess, and feeds its
 * response in as the next process's request, so the last response becomes Response. Cancel and
 * Pause go to the current process, timing metrics follow some steps, and failures are mapped to
 * failure codes and rethrown unless IsContinued lets the loop go on.
 */
using System;
using System.Data;
using System.Collections;
using Rendavan.Sdk.Event;
using Evritra.VantageService.Utilities.LogUtil;
using System.Management;
using System.Net;
using Newtonsoft.Json;
using Telrevex.Helpcenter.LocalRepository;
using Rendavan.Util;
using Rendavan.Engine.Process;
using Telrevex.ConnectionSettings;
using Telrevex.Helpcenter.Quest;
using Telrevex.UNC_Authenticator;
using Rendavan.Sdk;
using Rendavan.Logic;

namespace Rendavan.Engine.Task
{
    public abstract class Task
    {
        public searchingFolderDelegate spDelegate;

        /// <summary>
        /// Called from Start with a process's exception when IsContinued lets the loop go on; if it
        /// is null, such errors are dropped.
        /// </summary>
        public showErrMsgDelegate seDelegate;

        private IProcess currentProcess;

        /// <summary>
        /// Loaded into the session when Start begins; it may be null.
        /// </summary>
        private IList request;

        /// <summary>
        /// Set by Start to a copy of the last process's response.
        /// </summary>
        private IList response;

        private bool running;

        private IList processList;

        private Session session;

        /// <summary>
        /// 1-based position of the process now running, 0 before the first starts; Progress uses it
        /// to count the processes already finished.
        /// </summary>
        private int processRunning;

        private IList deferred; // The deferred updates during the process

        /// <summary>
        /// Set only by Cancel. Start checks it only before each process, so it stops the loop
        /// between processes.
        /// </summary>
        private bool cancel;

        public abstract string Name { get; }

        /// <summary>
        /// Every task starts uncancelled with a new session, which Start later fills from Request
        /// and Deferred.
        /// </summary>
        public Task()
        {
            this.cancel = false;
            this.Session = new Session();
        }

        /// <summary>
        /// Default false, so a failing process ends the task. Subclasses return true for processes
        /// whose errors should go to seDelegate and be skipped.
        /// </summary>
        protected virtual bool IsContinued(IProcess iprocess)
        {
            return false;
        }

        public abstract void PreTask();

        public abstract void PostTask();

        /// <summary>
        /// Built fresh on each read from processRunning and the current process's event. All
        /// arithmetic is integer, so fractions are dropped at each division. Reading it needs
        /// CurrentProcess set and a non-empty ProcessList.
        /// </summary>
        public TaskEvent Progress
        {
            get
            {
                TaskEvent taskEvent = new TaskEvent();
                if (this.Name == "ApplicableUpdatesTask")
                {
                    // Finished processes count as equal shares of 70 for this task name; with the
                    // third of four processes running this gives (2*70)/4 = 35.
                    taskEvent.Progress = ((this.processRunning - 1) * 70) / this.ProcessList.Count;
                }
                else
                {
                    // Same, out of 100: the third of four processes starts at (2*100)/4 = 50.
                    taskEvent.Progress = ((this.processRunning - 1) * 100) / this.ProcessList.Count;
                }
                // Only the event's runtime type matters below; an event of any other type leaves
                // the slots of Event unset and the percentage at the finished share.
                IEvent processEvent = this.CurrentProcess.progress;
                taskEvent.Event = new ProcessEvent();
                if (processEvent is DownloadProcessEvent)
                {
                    // Each branch sets its matching slot in Event and clears the other named
                    // slots.
                    taskEvent.Event.DownloadEvent = (DownloadProcessEvent)processEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.DownloadEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.DownloadEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.DownloadEvent.Progress;
                    // The running step adds its own percentage scaled to one share: 50% in a list
                    // of four adds 50/4 = 12, giving 62, or 47 under the 70 scale.
                    taskEvent.Progress += taskEvent.Event.DownloadEvent.Progress / this.ProcessList.Count;
                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.InstallEvent = null;
                    return taskEvent;
                }
                if (processEvent is InstallProcessEvent)
                {
                    taskEvent.Event.InstallEvent = (InstallProcessEvent)processEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.InstallEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.InstallEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.InstallEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.InstallEvent.Progress / this.ProcessList.Count;
                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.DownloadEvent = null;
                    return taskEvent;
                }
                if (processEvent is CommonProcessEvent)
                {
                    taskEvent.Event.CommonEvent = (CommonProcessEvent)processEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.CommonEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.CommonEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.CommonEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.CommonEvent.Progress / this.ProcessList.Count;
                    if (this.CurrentProcess is PackageRecognizerProcess)
                    {
                        // A package recognizer step adds a further term whatever the task name.
                        // With the third of four processes at 50%, (50*(2*30))/4 = 750, then
                        // 750/100 = 7 more points.
                        int progress = (taskEvent.Event.CommonEvent.Progress * ((this.processRunning - 1) * 30)) / this.ProcessList.Count;
                        taskEvent.Progress += progress / 100;
                    }
                    taskEvent.Event.DownloadEvent = null;
                    taskEvent.Event.InstallEvent = null;
                    return taskEvent;
                }
                // Unlike the branches above, this one does not return early, but it reaches the
                // same return.
                if (processEvent is SearchLocalProcessEvent)
                {
                    taskEvent.Event.SearchingEvent = processEvent as SearchLocalProcessEvent;
                    taskEvent.Event.GroupProcessName = taskEvent.Event.SearchingEvent.GroupProcessName;
                    taskEvent.Event.ProcessName = taskEvent.Event.SearchingEvent.ProcessName;
                    taskEvent.Event.Progress = taskEvent.Event.SearchingEvent.Progress;
                    taskEvent.Progress += taskEvent.Event.SearchingEvent.Progress / this.ProcessList.Count;
                    taskEvent.Event.CommonEvent = null;
                    taskEvent.Event.DownloadEvent = null;
                    taskEvent.Event.InstallEvent = null;
                }
                return taskEvent;
            }
        }

        public IProcess CurrentProcess
        {
            get
            {
                return this.currentProcess;
            }
            set
            {
                this.currentProcess = value;
            }
        }

        public IList Request
        {
            get
            {
                return this.request;
            }
            set
            {
                this.request = value;
            }
        }

        public IList Response
        {
            get
            {
                return this.response;
            }
            set
            {
                this.response = value;
            }
        }

        public IList ProcessList
        {
            get
            {
                return this.processList;
            }
            set
            {
                this.processList = value;
            }
        }

        public bool Running
        {
            get
            {
                return this.running;
            }
            set
            {
                this.running = value;
            }
        }

        public Session Session
        {
            get
            {
                return this.session;
            }
            set
            {
                this.session = value;
            }
        }

        public IList Deferred
        {
            get
            {
                return this.deferred;
            }
            set
            {
                this.deferred = value;
            }
        }

        public bool isCancel
        {
            get
            {
                return this.cancel;
            }
        }

        /// <summary>
        /// The flag is set first so Start stops before the next process, then the running process
        /// is asked to stop itself.
        /// </summary>
        public void Cancel()
        {
            this.cancel = true;
            if (this.CurrentProcess != null)
            {
                this.CurrentProcess.Cancel();
            }
        }

        /// <summary>
        /// Returns false when no process is running or when the current process's Pause returns
        /// false, as the base implementation does.
        /// </summary>
        public bool Pause(bool bPause)
        {
            bool paused = false;
            if (this.CurrentProcess != null)
            {
                paused = this.CurrentProcess.Pause(bPause);
            }
            return paused;
        }

        /// <summary>
        /// Any exception is logged, recorded as a failure code when it falls into the catalog,
        /// proxy or connection groups, and rethrown to the caller.
        /// </summary>
        public void StartExecution()
        {
            try
            {
                // The default cache policy applies to every web request in the application domain,
                // so this turns off HTTP caching for all later requests. A failure to set it is
                // ignored and the task runs anyway.
                HttpWebRequest.DefaultCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
            }
            catch (Exception)
            {
            }
            try
            {
                LogUtil.Logger.Info("PreTask");
                this.PreTask();
                LogUtil.Logger.Info("Start");
                this.Start();
                // Cleared before PostTask, so PostTask sees the task as no longer running.
                this.running = false;
                LogUtil.Logger.Info("PostTask");
                this.PostTask();
            }
            catch (Exception exception)
            {
                // Each of three exception groups records its own code through
                // Tools.UpdateXMLFailure. Other exceptions record nothing there but are still
                // logged and rethrown.
                if ((((exception is CatalogDescNotFoundException) || (exception is CatalogNotFoundException)) || (exception is CatalogErrorException)))
                {
                    Tools.UpdateXMLFailure(3);
                }
                else if (((((exception is ProxyAuthenticationCanceledException) || (exception is ProxyAuthenticationException)) || (exception is ProxyConnectionException)) || (exception is SocksConnectionException)) || (exception is AutoScriptEvaluationException))
                {
                    Tools.UpdateXMLFailure(2);
                }
                else if ((exception is HelpCenterServiceDisableException) || (exception is ConnectionFailureException))
                {
                    Tools.UpdateXMLFailure(1);
                }
                // CurrentProcess is null when the failure came before any process was set, for
                // example in PreTask.
                if (this.CurrentProcess == null)
                {
                    LogUtil.Logger.Error("An error occurred while the task: " + this.Name + " was executed the message from exception is" + exception.Message);
                }
                else
                {
                    LogUtil.Logger.Error("An error occurred while the task: " + this.Name + " executed the process: " + this.CurrentProcess.processName + " the message from exception is " + exception.Message);
                }
                this.running = false;
                throw exception;
            }
        }

        /// <summary>
        /// True only when the current step is named HttpsFileDownloaderProcess and its download
        /// type is XML. The out count is 0 for any step with another name.
        /// </summary>
        private bool IsDownloadXml(out int downloadFileCount)
        {
            bool isXml = false;
            downloadFileCount = 0;
            if (this.CurrentProcess.processName.Equals("HttpsFileDownloaderProcess"))
            {
                HttpsFileDownloaderProcess currentProcess = (HttpsFileDownloaderProcess)this.CurrentProcess;
                if (currentProcess != null)
                {
                    downloadFileCount = currentProcess.DownloadFileCount;
                    LogUtil.Logger.Info("****HttpsFileDownloaderProcess, type is: " + currentProcess.DownloadType);
                    isXml = currentProcess.DownloadType == FactoryFileDownloader.Download_Type.XML;
                }
            }
            return isXml;
        }

        private void SendDownloadXmlMetrics(string duration, int taskCount)
        {
            MetricEventFactory.CheckForUpdatesEventTaskParams taskParams = new MetricEventFactory.CheckForUpdatesEventTaskParams();
            taskParams.RepoType = MetricEventFactory.RepositoryType;
            taskParams.IsLoggedIn = Rendavan.Environment.EnvironmentManager.IsLIDLoggedIn;
            taskParams.VantageVersion = Rendavan.Environment.EnvironmentManager.CurrentUapVersion;
            Rendavan.Util.NewMetricCollection.DownloadXml(MetricEventFactory.LaunchMode, taskCount, taskParams, duration, MetricEventFactory.Constants.TaskResult.Success.ToString(), "");
        }

        /// <summary>
        /// Sends nothing for an empty list. Updates whose CheckDuration parses to 5 seconds or more
        /// are listed as slow: "7.2" is listed, while "3" and unparseable text are not. The count
        /// sent covers every update, slow or not.
        /// </summary>
        private void SendEvaluateUpdatesMetrics(string duration, Rendavan.Beans.Update[] updateList)
        {
            MetricEventFactory.CheckForUpdatesEventTaskParams taskParams = new MetricEventFactory.CheckForUpdatesEventTaskParams();
            taskParams.RepoType = MetricEventFactory.RepositoryType;
            taskParams.IsLoggedIn = Rendavan.Environment.EnvironmentManager.IsLIDLoggedIn;
            taskParams.VantageVersion = Rendavan.Environment.EnvironmentManager.CurrentUapVersion;
            System.Collections.Generic.List<MetricEventFactory.EvaluateUpdatesEventDescription> slowUpdates = new System.Collections.Generic.List<MetricEventFactory.EvaluateUpdatesEventDescription>();
            if (updateList.Length != 0)
            {
                foreach (Rendavan.Beans.Update update in updateList)
                {
                    MetricEventFactory.EvaluateUpdatesEventDescription item = new MetricEventFactory.EvaluateUpdatesEventDescription();
                    item.UpdateId = update.Id;
                    item.Duration = update.CheckDuration;
                    float seconds = 0f;
                    if (float.TryParse(item.Duration, out seconds) && (seconds >= 5))
                    {
                        slowUpdates.Add(item);
                    }
                }
                Rendavan.Util.NewMetricCollection.EvaluateUpdates(MetricEventFactory.LaunchMode, updateList.Length, taskParams, duration, MetricEventFactory.Constants.TaskResult.Success.ToString(), slowUpdates);
            }
        }

        /// <summary>
        /// Loads the request and deferred lists into the one Session once, then after each process
        /// copies its response into the request for the next. A process that throws either ends the
        /// task by rethrowing or, depending on IsContinued and the exception type, is skipped so
        /// the loop moves on.
        /// </summary>
        private void Start()
        {
            LogUtil.Logger.Info("Starting the task");
            // Reset so that Progress counts from the first process on every run.
            this.processRunning = 0;
            Session objSession = this.Session;
            this.Session.UpdateRequest = this.Request;
            this.Session.DeferredUpdates = this.Deferred;
            if (this.Session.UpdateRequest == null)
            {
                // A null Request becomes an empty list, so the first process always has a request
                // to read.
                this.Session.UpdateRequest = new ArrayList();
            }
            this.Session.UpdateResponse = new ArrayList();
            foreach (IProcess process1 in this.ProcessList)
            {
                try
                {
                    if (this.cancel)
                    {
                        break;
                    }
                    this.CurrentProcess = process1;
                    LogUtil.Logger.Info("The current process is:" + this.CurrentProcess.processName);
                    // Incremented before the process starts, so the first process runs with 1 and
                    // Progress treats none as finished.
                    this.processRunning++;
                    // Every process gets the same session object, so what one process writes is
                    // what the next one reads.
                    this.CurrentProcess.session = objSession;
                    LogUtil.Logger.Info("Executing the PreProcess " + this.CurrentProcess.processName);
                    this.running = true;
                    // Start time for the metrics below; the measured span covers PreProcess, Start
                    // and PostProcess.
                    DateTime startTime = System.DateTime.Now;
                    this.CurrentProcess.PreProcess();
                    LogUtil.Logger.Info("Executing the StartProcess " + this.CurrentProcess.processName);
                    this.CurrentProcess.Start();
                    LogUtil.Logger.Info("Executing the PostProcess " + this.CurrentProcess.processName);
                    this.CurrentProcess.PostProcess();
                    // Copied into a new list because the response list is cleared next; without
                    // the copy, the next process would receive an empty request.
                    this.Session.UpdateRequest = new ArrayList(this.CurrentProcess.session.UpdateResponse);
                    // The last process's response is not cleared, so it can become Response after
                    // the loop.
                    if (this.processRunning < this.ProcessList.Count)
                    {
                        LogUtil.Logger.Info("The size for the UpdateResponse is " + this.Session.UpdateResponse.Count);
                        this.Session.UpdateResponse.Clear();
                    }
                    LogUtil.Logger.Info("The process " + this.CurrentProcess.processName + "has been finished.");

                    KeyProcessLogger.Instance.LogPhaseInfo(ProgressThread.ResultStatus.SUCCESS);

                    int downloadFileCount = 0;
                    // Download metrics are sent only for XML downloads that fetched at least one
                    // file.
                    if (this.IsDownloadXml(out downloadFileCount))
                    {
                        if (downloadFileCount > 0)
                        {
                            TimeSpan ts = System.DateTime.Now - startTime;
                            double processTime = ts.TotalSeconds;
                            this.SendDownloadXmlMetrics(processTime.ToString("0.000"), downloadFileCount);
                        }
                    }
                    // Evaluation metrics follow every package recognizer step, with its elapsed
                    // time and the updates it evaluated.
                    if (this.CurrentProcess.processName.Equals("PackageRecognizerProcess"))
                    {
                        TimeSpan ts = System.DateTime.Now - startTime;
                        Rendavan.Beans.Update[] evaluateUpdatesList = (this.CurrentProcess as PackageRecognizerProcess).GetEvaluateUpdates();
                        double duration = ts.TotalSeconds;
                        this.SendEvaluateUpdatesMetrics(duration.ToString("0.000"), evaluateUpdatesList);
                    }
                }
                catch (Exception exception)
                {

                    // When disk space runs out, every update in the current request that is not
                    // already installed is stamped with the current time. It is then marked failed
                    // in both databases and in the update history with an insufficient-disk-space
                    // note.
                    if (exception is Telrevex.FileDownloader.NotEnoughDiskSpace && session.UpdateRequest != null)
                    {
                        if (session.UpdateRequest.Count > 0) {
                            Rendavan.UpdateHistory.UpdateHistoryManager hm = new Rendavan.UpdateHistory.UpdateHistoryManager();
                            foreach (Rendavan.Beans.Update update in session.UpdateRequest)
                            {
                                if (update.Status != Rendavan.Beans.UpdateStatus.INSTALL_SUCCESSFUL)
                                {
                                    update.InstallDate = System.DateTime.Now.Ticks;
                                    DataBase.Instance.ChangeInstallDate(update, false);
                                    DataBase.Instance.ChangeStatus(update, Rendavan.Beans.UpdateStatus.INSTALL_FAILED);
                                    UpateTaskListDataBase.Instance.ChangeUpdateTaskStatus(update.Id, UpdateTaskStatus.installfailed, false);
                                    hm.SaveUpdateHistory(update, "" + Rendavan.Beans.UpdateStatus.INSTALL_FAILED, "Insufficient disk space");
                                }
                            }
                        }
                        
                    }
                    // For these two processes, the proxy errors get specific log lines and
                    // continue to the checks below, while a missing catalog is rethrown at once.
                    if ((this.CurrentProcess is HelpCenterQuestProcess) || (this.CurrentProcess is HelloProcess))
                    {
                        if (exception is ProxyAuthenticationException)
                        {
                            LogUtil.Logger.Error("Failed to download update from support center: proxy authentication failed, incorrect username or password!, e:" + exception.Message);
                        }
                        if (exception is ProxyAuthenticationCanceledException)
                        {
                            LogUtil.Logger.Error("Failed to download update from support center: proxy authentication failed, user cancel authentication process! e:" + exception.Message);
                        }
                        if (exception is ProxyConnectionException)
                        {
                            LogUtil.Logger.Error("Failed to download update from support center: failed to connect to proxy! e:" + exception.Message);
                        }
                        if (exception is CatalogNotFoundException)
                        {
                            LogUtil.Logger.Error("Failed to download update from support center: " + exception.Message);
                            throw exception;
                        }
                    }
                    if (this.CurrentProcess is HelpCenterIndexRepositoryProcess)
                    {
                        LogUtil.Logger.Error("Failed to download update from local repository, e:" + exception.Message);
                    }
                    // If the subclass lets this process be skipped, the error goes to seDelegate
                    // when one is set, except a HostedRepositoryException, and the loop continues.
                    if (this.IsContinued(process1))
                    {
                        if (((this.seDelegate != null) && !(exception is HostedRepositoryException)))
                        {
                            this.seDelegate(exception);
                        }
                    }
                    else if (!(exception is HostedRepositoryException))
                    {
                        // Reached for any exception but HostedRepositoryException, which is
                        // swallowed here so the next process still runs.
                        throw exception;
                    }
                }
            }
            // If ProcessList was empty or the loop was cancelled before the first process,
            // CurrentProcess is null and the task's own session response is used.
            if (this.CurrentProcess == null)
            {
                this.Response = new ArrayList(this.Session.UpdateResponse);
                return;
            }
            // Each process was given this.Session at the top of the loop, so this copies the last
            // process's response into a list apart from the session's own.
            this.Response = new ArrayList(this.CurrentProcess.session.UpdateResponse);
        }


    }
}
