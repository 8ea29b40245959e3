using NormeVik.Core.Factories;
using NormeVik.Engine.Modules;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using NormeVik.Core.Services;

namespace NormeVik.Services
{
    public sealed class ProcessMonitorService
    {
        /// <summary>
        /// Process-wide singleton; the lock object is static, but a single instance exists anyway.
        /// </summary>
        private static readonly Lazy<ProcessMonitorService> _instance = new Lazy<ProcessMonitorService>(() => new ProcessMonitorService());
        private static readonly object _controlAccess = new object();
        private TaskCompletionSource<bool> _garneVelTaskControl;
        private int _processId;
        private Action<int> _terminateApplicationCallback;

        private ProcessMonitorService() { }

        public static ProcessMonitorService GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Start the evritra vantage watcher.
        /// </summary>
        /// <param name="processId">The evritra vantage process id index.</param>
        public void GarneVelProcessWatcher(int processId, Action<int> terminateApplicationCallback)
        {
            lock (_controlAccess)
            {
                // A repeated request from the same host pid does not start a second watcher. After
                // a failure the pid is set back to 0, so the next request starts over.
                if (_processId == processId)
                {
                    return;
                }

                // The callback and pid are replaced before the background task starts, so an
                // earlier watcher that finishes later calls the newest callback.
                _terminateApplicationCallback = terminateApplicationCallback;
                _processId = processId;
                // The source is created under the lock and the previous watcher's source is
                // completed so that watcher ends. Continuations run asynchronously so that
                // TrySetResult does not run the rest of a watcher task inline.
                _garneVelTaskControl?.TrySetResult(true);
                var taskControl = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                _garneVelTaskControl = taskControl;
                _ = Task.Run(async () =>
                 {
                     LoggerFactory.Info<ProcessMonitorService>("Start", nameof(GarneVelProcessWatcher));
                     LoggerFactory.Trace<ProcessMonitorService>($"{nameof(processId)}: {processId}", nameof(GarneVelProcessWatcher));
                     Process garneVelProcess = null;
                     try
                     {
                         try
                         {
                             garneVelProcess = GetProcessById(processId);
                         }
                         catch (Exception ex)
                         {
                             LoggerFactory.Error<ProcessMonitorService>("Exception while getting process", ex, nameof(GarneVelProcessWatcher));
                             // A pid that no longer exists makes Process.GetProcessById throw;
                             // cleanup still runs before the exception reaches the outer handler.
                             await TerminateApplicationWorkflowAsync(processId);
                             throw;
                         }
                         if (garneVelProcess == null || garneVelProcess.HasExited)
                         {
                             await TerminateApplicationWorkflowAsync(processId);
                             return;
                         }

                         // If the process exits between the HasExited check and this registration,
                         // Exited is still raised once EnableRaisingEvents is set.
                         RegisterProcessExitCallback(garneVelProcess);

                         // When the task is completed, finish the thread's execution
                         await taskControl.Task;
                         return;
                     }
                     catch (Exception ex)
                     {
                         _processId = 0;
                         taskControl.TrySetResult(false);
                         LoggerFactory.Error<ProcessMonitorService>("Exception", ex, nameof(GarneVelProcessWatcher));
                     }
                     finally
                     {
                         garneVelProcess?.Dispose();
                         LoggerFactory.Info<ProcessMonitorService>("End", nameof(GarneVelProcessWatcher));
                     }
                 });
            }
        }

        /// <summary>
        /// Register the process exit callback to handle the process termination.
        /// </summary>
        /// <param name="targetProcess">The target process.</param>
        private void RegisterProcessExitCallback(Process targetProcess)
        {
            try
            {
                LoggerFactory.Info<ProcessMonitorService>("Start", nameof(RegisterProcessExitCallback));
                // Exited is raised only when EnableRaisingEvents is true.
                targetProcess.EnableRaisingEvents = true;
                // An async void handler, so exceptions must be caught here or they would be thrown
                // on a thread-pool thread.
                targetProcess.Exited += async (sender, args) =>
                {
                    try
                    {
                        await TerminateApplicationWorkflowAsync(targetProcess.Id);
                    }
                    catch (Exception ex)
                    {
                        LoggerFactory.Error<ProcessMonitorService>($"Exception occurred while terminating application workflow for process ID {targetProcess.Id}", ex, nameof(RegisterProcessExitCallback));
                    }
                };
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<ProcessMonitorService>("Exception", ex, nameof(RegisterProcessExitCallback));
                throw;
            }
            finally
            {
                LoggerFactory.Info<ProcessMonitorService>("End", nameof(RegisterProcessExitCallback));
            }
        }

        /// <summary>
        /// It executes all termination activities.
        ///
        /// Termination workflow triggers:
        ///     - Vantage process not found or already exited;
        ///     - Vantage process exit.
        ///
        /// The current tasks executed are:
        ///     - Cancel scan;
        ///     - Clear init server mode;
        ///     - Change LDE Server mode;
        ///     - Reset addin configuration;
        ///     - Cancel keep alive.
        /// </summary>
        /// <param name="callerPid">Target Process ID</param>
        private async Task TerminateApplicationWorkflowAsync(int callerPid)
        {
            LoggerFactory.Info<ProcessMonitorService>("Start", nameof(TerminateApplicationWorkflowAsync));
            try
            {
                // The steps run in order and any failure skips the rest, but the finally block
                // still notifies the caller. The source is completed with true on success and
                // with false on failure.
                var response = BaseContract.Instance.CancelScan(true);
                LoggerFactory.Trace<ProcessMonitorService>($"Canceled Scan With Response: {response}", nameof(TerminateApplicationWorkflowAsync));
                ServerInitModeService.GetInstance().ClearInitServerMode();
                // Clearing the flag alone does not change the server; it is switched to None
                // explicitly so it does not keep the host's mode.
                await LdeApi.LdeApiManager.LdeApiManager.GetInstance().ChangeServerMode(Evritra.LdeApi.Core.Enums.ServerInitMode.None);

                ConfigureAddinService.GetInstance().Reset();

                CompleteGarneVelTask(callerPid, true);
                AddinLifeCycleManager.CancelKeepAlive();
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<ProcessMonitorService>("Exception", ex, nameof(TerminateApplicationWorkflowAsync));
                CompleteGarneVelTask(callerPid, false);
                throw;
            }
            finally
            {
                // Always runs, so AddinEntry's wait is released even when cleanup throws.
                _terminateApplicationCallback.Invoke(callerPid);
                LoggerFactory.Info<ProcessMonitorService>("End", nameof(TerminateApplicationWorkflowAsync));
            }
        }

        private void CompleteGarneVelTask(int callerPid, bool succeeded)
        {
            lock (_controlAccess)
            {
                if (callerPid != _processId)
                {
                    return;
                }
                if (!succeeded)
                {
                    _processId = 0;
                }
                _garneVelTaskControl?.TrySetResult(succeeded);
            }
        }

        /// <summary>
        /// Get the process by id.
        /// </summary>
        /// <param name="processId">The target process ID.</param>
        /// <returns></returns>
        public Process GetProcessById(int processId)
        {
            try
            {
                LoggerFactory.Info<ProcessMonitorService>("Start", nameof(GetProcessById));
                LoggerFactory.Trace<ProcessMonitorService>($"{nameof(processId)}: {processId}", nameof(GetProcessById));
                // Throws ArgumentException when no process has the given id.
                return Process.GetProcessById(processId);
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<ProcessMonitorService>("Exception", ex, nameof(GetProcessById));
                throw;
            }
            finally
            {
                LoggerFactory.Info<ProcessMonitorService>("End", nameof(GetProcessById));
            }
        }
    }
}
