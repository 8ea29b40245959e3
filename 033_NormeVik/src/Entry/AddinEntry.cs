using Evritra.LdeApi.Core.Enums;
using NormeVik.Core.Enums;
using NormeVik.Core.Factories;
using NormeVik.Engine.Modules;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Metrics;
using NormeVik.Core.Services;
using NormeVik.Engine.Interfaces;
using NormeVik.Engine.Services;
using NormeVik.LdeApi.LdeApiManager;
using NormeVik.Services;

namespace NormeVik.Entry
{
    [Export(typeof(GarneVel.Addin.IAddin))]
    public class AddinEntry : AddinBase
    {
        private readonly IAddinSettingsManager _addinSettingsManager;
        private readonly IHypothesisService _hypothesisService;
        private readonly IScheduleScanService _scheduleScanService;

        /// <summary>
        /// Keeps track of the last known Caller Process ID for processing requests from the AddinBase class.
        /// Represents the last known Caller Process ID initialized to -1.
        /// </summary>
        private int _lastCallerPid = -1;

        /// <summary>
        /// Controls access to the process to ensure exclusive execution.
        /// Semaphore requests and releases occur on exit and entry of AddinEntry.HandleRequest.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Event used to signal that the lde scan should finish the process.
        /// </summary>
        private AutoResetEvent _processFinishedEvent = new AutoResetEvent(false);

        /// <summary>
        /// Queue of <see cref="AddinEntry.HandleRequest"/> waiting to process a request.
        /// </summary>
        private readonly ConcurrentQueue<int> _waitingThreads = new ConcurrentQueue<int>();


        /// <summary>
        /// The parameterless constructor is what MEF uses when it creates the exported add-in.
        /// </summary>
        public AddinEntry() : 
            this(new MetricsRecorder(), new VantageServiceSettingsUtils(), new HypothesisService(), new ScheduleScanService()) { }

        /// <summary>
        /// Constructor for <see cref="AddinEntry"/> to provide a mock <see cref="IMetricsRecorder"/> for unit testing purposes.
        /// </summary>
        /// <param name="metricsRecorder">The <see cref="IMetricsRecorder"/> object to send metrics information.</param>
        public AddinEntry(IMetricsRecorder metricsRecorder, IAddinSettingsManager addinSettingsManager,
            IHypothesisService hypothesisService, IScheduleScanService scheduleScanService)
        {
            _addinSettingsManager = addinSettingsManager;
            _hypothesisService = hypothesisService;
            _scheduleScanService = scheduleScanService;

            metricsRecorder.SendGenericActionMetricsData("ReportaddinDAU", "AddinStart"); // "ReportaddinDAU" is for the DAU/MAU metric
            try
            {
                // A failure here is only logged, so a bad schedule cannot stop the add-in from
                // loading.
                _scheduleScanService.CorrectPreviousMonthlySchedules();
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<AddinEntry>("Failed to check and correct previous monthly schedules.", ex, ".ctor");
            }
        }

        /// <summary>
        /// Name of the addin module
        /// </summary>
        public override string Name => "NormeVik";

        /// <summary>
        /// The AddinBase.OnXXXMethod will be call in IPC thread,
        /// Need to create child thread in case of blocking the IPC thread.
        /// </summary>
        /// <param name="req">Vantage client request. Including caller' pid and client id.</param>
        /// <param name="progressCallback">
        /// In case it will take a while to debug on Vantage, Vantage core will try 10s at each time.
        /// So it's better for the function to call progressCallback to make report the progress.
        /// </param>
        /// <returns>Response to this request.</returns>
        public override Response HandleRequest(Request req, Action<Response> progressCallback)
        {
            // Termination workflow executed in ProcessMonitorService
            WaitForOldProcessToFinish((int) req.CallerPid);

            // Request Handle
            AddinLifeCycleManager.KeepAlive();
            // Registered for each request, but only a new pid starts a watcher; its callback wakes
            // WaitForOldProcessToFinish.
            ProcessMonitorService.GetInstance().GarneVelProcessWatcher((int) req.CallerPid,
                finishedCallerPid =>
                {
                    _processFinishedEvent.Set(); // Notify that the addin can make a new scan to avoid issues
                    LoggerFactory.Trace<AddinEntry>(
                        $"Process with {nameof(req.CallerPid)} {finishedCallerPid} has completed. ProcessFinishedEvent has been set", nameof(HandleRequest));
                });
            // Runs after the wait, so a previous host's ClearInitServerMode has already happened
            // and the new segment's mode is applied.
            ServerInitModeService.GetInstance().InitServerMode(req.ClientId);
            UpdateClientId(req);

            return RequestDispatcher.HandleRequest(req, progressCallback);
        }
        /// <summary>
        /// This method is responsible for ensuring that a new request will only be processed after completion of previous request using its caller process ID.
        /// This method ensures that the method using it will wait until the specified process is complete before executing further instructions.
        /// </summary>
        /// <param name="callerPid">Integer that represents the request id and is the same as the caller process id.</param>
        private void WaitForOldProcessToFinish(int callerPid)
        {
            // These reads happen outside the semaphore, so concurrent requests can read the same
            // _lastCallerPid.
            bool isSameCallerPid = callerPid == _lastCallerPid;
            bool isLastCallerPidUnset = _lastCallerPid == -1;


            // if the last caller pid is the same as the current caller pid, do nothing and exit the method
            if (isSameCallerPid)
            {
                LoggerFactory.Trace<AddinEntry>($"CallerPid {callerPid} matches lastCallerPid. Exiting method.", nameof(WaitForOldProcessToFinish));
                return;
            }

            // if the last caller pid is not known, set it and exit the method. 
            if (isLastCallerPidUnset && Interlocked.CompareExchange(ref _lastCallerPid, callerPid, -1) == -1)
            {
                LoggerFactory.Trace<AddinEntry>($"LastCallerPid is unset. Setting lastCallerPid to {callerPid}. Exiting method.", nameof(WaitForOldProcessToFinish));
                return;
            }

            // enqueue the current caller pid and wait for the process ID that matches the last caller pid to finish
            _waitingThreads.Enqueue(callerPid);
            LoggerFactory.Trace<AddinEntry>($"Waiting for the process with ID {_lastCallerPid} to finish. Current CallerPid: {callerPid}", nameof(WaitForOldProcessToFinish));
            _semaphore.Wait();
            try
            {
                if (_waitingThreads.TryDequeue(out int dequeuedCallerPid))
                {
                    // The dequeued pid can be the last caller's own pid when that caller queued
                    // here too; its request then goes ahead without waiting.
                    if (dequeuedCallerPid == _lastCallerPid) // Verify callerPid in case of a new HandleRequest enter in the queue
                    {
                        LoggerFactory.Trace<AddinEntry>($"CallerPid {dequeuedCallerPid} matches lastCallerPid. Exiting method.", nameof(WaitForOldProcessToFinish));
                        return;
                    }

                    // 1 minute = 60000 ms. On timeout the request continues anyway and becomes the
                    // new last caller.
                    int waitingProcessFinishTimeout = (int)TimeSpan.FromMinutes(1).TotalMilliseconds; // Await for process termination is limited to a minute
                    bool processFinished = _processFinishedEvent.WaitOne(waitingProcessFinishTimeout);
                    if (!processFinished)
                    {
                        LoggerFactory.Warn<AddinEntry>($"Timeout after {waitingProcessFinishTimeout} ms waiting for the process with ID {_lastCallerPid} to finish.",
                            nameof(WaitForOldProcessToFinish));
                    }
                    else
                    {
                        LoggerFactory.Info<AddinEntry>($"The waiting process for the ID {_lastCallerPid} was completed successfully.",
                            nameof(WaitForOldProcessToFinish));
                    }
                    // Clears a signal left from an earlier exit so it cannot release the next
                    // waiter early.
                    _processFinishedEvent.Reset();
                    _lastCallerPid = callerPid;
                    LoggerFactory.Trace<AddinEntry>($"Updated lastCallerPid to {callerPid}.", nameof(WaitForOldProcessToFinish));
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the request still proceeds.
                LoggerFactory.Error<AddinEntry>($"An error occurred while processing CallerPid {callerPid}: {ex.Message}", nameof(WaitForOldProcessToFinish));
            }
            finally
            {
                _semaphore.Release();
            }
        }


        /// <inheritdoc/>
        public override void OnAppxDeploymentEvent(AppxDeploymentEventArgs eventArgs)
        {
            if (eventArgs == null)
            {
                LogUtil.Logger.Error("AppxDeploymentEventArgs args is null");
                return;
            }

            var scheduleService = new ScheduleScanService();
            scheduleService.DeleteScheduleScanOnShellUninstall(eventArgs);
        }

        private void UpdateClientId(Request req)
        {
            LogUtil.Logger.Info("UpdateClientId begin");
            try
            {
                string addinSettingsClientId = _addinSettingsManager.GetClientId();
                // An empty client id never overwrites the stored one, and the store is written
                // only when the value changes.
                if (!string.IsNullOrEmpty(req.ClientId) && req.ClientId != addinSettingsClientId)
                {
                    _addinSettingsManager.SetClientId(req.ClientId);
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error($"Failed to update client id: {e.Message}");
            }
            finally
            {
                LogUtil.Logger.Info("UpdateClientId end");
            }
        }

        /// <summary>
        /// The AddinBase.OnXXXMethod will be called in IPC thread
        /// Need to create child thread in case of blocking the IPC thread
        /// </summary>
        /// <param name="eventArgs">Scheduled task event, including event name, task name.</param>
        public override void OnSchedulerEvent(ScheduleEventArgs eventArgs)
        {
            LogUtil.Logger.Info("OnSchedulerEvent begin");
            try
            {
	            var scheduleScanKeyMaps = ScheduleScanKeyMaps.GetScheduleScanKeyMaps();
	            // A schedule that fires while the feature is unavailable is ignored. The feature
	            // check runs before the null check, so it happens even with null event args.
	            if(!_hypothesisService.LoadFeaturesAvailableFromHypothesis(scheduleScanKeyMaps))
	            {
                    LogUtil.Logger.Info("Schedule Scan feature is not available.");
					return;
				}

                if (eventArgs == null)
                {
                    LogUtil.Logger.Info($"Failed to start {nameof(OnSchedulerEvent)}: {nameof(eventArgs)} is null.");
                    return;
                }
                // Exceptions from parsing the task name or from triggering the scan are logged
                // here, not propagated to the IPC thread.
                _scheduleScanService.TriggerScheduleScan(ScheduleTypeExtensions.ToScheduleType(eventArgs.TaskName));
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Exception: " + ex.Message);
            }
            finally
            {
                LogUtil.Logger.Info("OnSchedulerEvent end");
            }
        }

    }
}
