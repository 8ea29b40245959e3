/*
 * Creates, reads and removes scheduled scan registrations by turning JSON request payloads into
 * event subscriptions registered through the event helper. It can also mirror the requested
 * schedule in add-in settings so the schedule can be reported back later. The public create, info
 * and delete methods validate and deserialize their payload, log and rethrow any failure, and
 * return a JSON response. The other public methods build request objects, serialize them and send
 * them back through those same three methods. When a schedule fires, TriggerScheduleScan either
 * queues a message for the Basic type or launches the scan protocol in the logged-in user's
 * session. On a new enough OS with focus settings active, it registers a temporary schedule one
 * hour later instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using NormeVik.Engine.Interfaces;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.DeviceInformation.OS;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using NormeVik.Core;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Enums;
using NormeVik.Core.Models.FocusAssist;
using NormeVik.Core.Services;
using NormeVik.Core.Services.FocusAssist;
using NormeVik.Core.Wrapper;
using NormeVik.Core.Wrapper.Interfaces;
using System.Windows.Forms;
using NormeVik.Engine.Utils;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.Messaging;

namespace NormeVik.Engine.Services
{
    /// <summary>
    /// ScheduleScan service is responsible for creating, deleting and get scheduled scan info
    /// </summary>
    public class ScheduleScanService : IScheduleScanService
    {
        /// <summary>
        /// Used to read and register event subscriptions, to unregister scheduled events by task
        /// scheduler name and to look up their next run time.
        /// </summary>
        private readonly IEventHelperWrapper _eventHelperWrapper;
        /// <summary>
        /// Holds the single stored schedule payload: CreateScheduleScan writes it,
        /// GetScheduleScanInfo reads it and DeleteScheduleScan clears it, depending on their flags.
        /// </summary>
        private readonly IAddinSettingsManager _addinSettingsManager;
        private readonly IProtocolService _protocolService;
        private readonly IFocusAssistService _focusAssistService;
        private readonly IWindowsInfo _windowsInfo;
        private readonly IProcessLauncherWrapperFactory _processLauncherWrapperFactory;
        private readonly IDateTimeWrapper _dateTimeWrapper;
        /// <summary>
        /// Turns a deserialized create request and its raw payload into the subscription arguments
        /// that are registered as the scheduled event.
        /// </summary>
        private readonly IScheduleScanSubArgs _scheduleScanSubArgs;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScheduleScanService()
        {
            // The default constructor builds concrete implementations itself, and the protocol
            // service receives the same settings manager instance this class uses.
            _eventHelperWrapper = new EventHelperWrapper();
            _addinSettingsManager = new VantageServiceSettingsUtils();
            _protocolService = new ProtocolService(_addinSettingsManager);
            _focusAssistService = new FocusAssistService();
            _windowsInfo = Device.Os;
            _processLauncherWrapperFactory = new ProcessLauncherWrapperFactory();
            _dateTimeWrapper = new DateTimeWrapper();
            _scheduleScanSubArgs = new ScheduleScanSubArgs();
        }
        /// <summary>
        /// Constructor for UT
        /// </summary>
        /// <param name="eventHelperWrapper"></param>
        /// <param name="addinSettingsManager"></param>
        public ScheduleScanService(IEventHelperWrapper eventHelperWrapper, IAddinSettingsManager addinSettingsManager, 
            IProtocolService protocolService, IFocusAssistService focusAssistService, IWindowsInfo windowsInfo, 
            IProcessLauncherWrapperFactory processLauncherWrapperFactory, IDateTimeWrapper dateTimeWrapper, IScheduleScanSubArgs scheduleScanSubArgs)
        {
            // Stores each dependency exactly as passed, so tests can substitute every
            // collaborator, including the clock and OS information used by the postponement logic.
            _eventHelperWrapper = eventHelperWrapper;
            _addinSettingsManager = addinSettingsManager;
            _protocolService = protocolService;
            _focusAssistService = focusAssistService;
            _windowsInfo = windowsInfo;
            _processLauncherWrapperFactory = processLauncherWrapperFactory;
            _dateTimeWrapper = dateTimeWrapper;
            _scheduleScanSubArgs = scheduleScanSubArgs;
        }

        /// <summary>
        /// Corrects the previous "Monthly" schedule types, which ended up falling back to "Some days of the month" types if configured with days greater than 28.
        /// This was caused by missing data in the UI and schedule payloads as well as how the scheduling service handles it.
        /// </summary>
        public void CorrectPreviousMonthlySchedules()
        {
            // Takes the first subscription named "ScheduleEvent"; if none exists, FirstOrDefault
            // yields null and the null-conditional check below treats it like missing arguments.
            EventSubscription scheduleEvent = _eventHelperWrapper.GetEventSubscription()
                .Where(eventSubscription => string.Equals(eventSubscription.Name, "ScheduleEvent"))
                .FirstOrDefault();

            if (string.IsNullOrEmpty(scheduleEvent?.SubscriptionArgsJson))
            {
                LogUtil.Logger.Info($"[CorrectPreviousMonthlySchedules] - No arguments found for the hardware-scan addin's schedule event");
                return;
            }

            // Flattens the triggers of every schedule in the stored arguments into one list, so a
            // subscription with two schedules of one trigger each counts as two.
            List<ScheduleTrigger> triggers = SerializeUtil.Serialization<ScheduleSubArgs>
                .FromJson(scheduleEvent.SubscriptionArgsJson)
                .Schedules
                .SelectMany(schedule => schedule.Triggers).ToList();

            // Correction is only attempted when exactly one trigger exists; zero or several
            // triggers leave the registration untouched.
            if (triggers.Count != 1)
            {
                LogUtil.Logger.Info($"[CorrectPreviousMonthlySchedules] - Trigger count is not 1, skipping correction.");
                return;
            }

            ScheduleTrigger trigger = triggers.First();
            // Enumerable.Range(29, 3) yields 29, 30 and 31, so only Monthly triggers whose first
            // configured day is one of those are rebuilt; day 28 or lower is left as is.
            if (trigger.Type == ScheduleTypes.Monthly && Enumerable.Range(29, 3).Contains(trigger.DaysOfMonth[0]))
            {
                // Both the removal and the replacement target ScheduleType.Basic; the old
                // registration is removed first and the replacement registered after it.
                DeleteScheduleScanRequest deleteRequest = new DeleteScheduleScanRequest
                {
                    ScheduleType = ScheduleType.Basic
                };

                LogUtil.Logger.Info($"[CorrectPreviousMonthlySchedules] - Deleting previous schedule");
                // Uses the default deleteScheduleInfo of true, so the stored schedule is cleared
                // and then rewritten by CreateScheduleScan below; any exception from either call
                // propagates out of this method.
                DeleteScheduleScan(JsonConvert.SerializeObject(deleteRequest));

                // The "tt" format gives "AM" or "PM". If that text names no member of
                // ScheduleScanTimeOfDay, TryParse returns false and periodOfDay keeps the enum's
                // default value.
                Enum.TryParse(trigger.TriggerTime.ToString("tt", CultureInfo.InvariantCulture), out ScheduleScanTimeOfDay periodOfDay);

                // Rebuilds the trigger as an every-month request for the same day. For example, a
                // trigger at 18:45 on day 30 becomes DayOfMonth 30, ExecutionTime "06:45" (12-hour
                // "hh" format) and a period parsed from "PM".
                ScheduleScanMonthRequest newScheduleRequest = new ScheduleScanMonthRequest
                {
                    ScheduleType = ScheduleType.Basic,
                    IntervalFrequency = ScheduleScanIntervalFrequency.NdayEveryoneMonths,
                    DayOfMonth = trigger.DaysOfMonth[0],
                    PeriodOfDay = periodOfDay,
                    ExecutionTime = trigger.TriggerTime.ToString("hh:mm", CultureInfo.InvariantCulture),
                    MonthOfYear = ScheduleScanMonthsOfYear.Everymonth
                };

                string payloadJson = JsonConvert.SerializeObject(newScheduleRequest);
                LogUtil.Logger.Info($"[CorrectPreviousMonthlySchedules] - Creating new schedule: {payloadJson}");

                CreateScheduleScan(payloadJson);
            }
        }

        /// <summary>
        /// Create schedule scan
        /// </summary>
        /// <param name="payload">CreateScheduleScanRequest json string</param>
        /// <param name="storeScheduleInfo">Indicates whether the schedule should be stored for current user</param>
        /// <returns></returns>
        public string CreateScheduleScan(string payload, bool storeScheduleInfo = true)
        {
            try
            {
                LogUtil.Logger.Info(payload);
                // Validation throws on an invalid payload; the exception is logged and rethrown by
                // the catch below.
                PayloadValidation.ThrowIfNotValid<CreateScheduleScanRequest>(payload, true);
                // Success starts false and only becomes true when registration returns the success
                // constant.
                var output = new CreateScheduleScanResponse
                {
                    Success = false
                };
                var scheduleScanRequest = SerializeUtil.Serialization<CreateScheduleScanRequest>.FromJson(payload);
                // The subscription arguments are built before settings are touched, so an
                // exception here leaves the stored schedule unchanged.
                var subArgs = _scheduleScanSubArgs.GenerateScheduleEvent(scheduleScanRequest, payload);
                // When storing is requested, the stored schedule is cleared and replaced by the
                // raw payload before registration runs. A failed registration therefore still
                // leaves the new payload stored. PostponeSchedule passes false so a temporary
                // schedule does not overwrite the saved one.
                if(storeScheduleInfo)
                {
                    _addinSettingsManager.ClearScanSchedule();
                    _addinSettingsManager.SetScanSchedule(payload);
                }

                LogUtil.Logger.Info(subArgs.ToJson());
                var result = _eventHelperWrapper.RegisterEvent(subArgs);
                output.Success = result == ScheduleScanConstants.EVENT_SUCCESS;
                return output.ToJson();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("[CreateScheduleScan] - Exception: " + ex.Message);
                // A bare throw rethrows the original exception with its stack trace after logging
                // only its message.
                throw; 
            }
        }

        /// <summary>
        /// Get Schedule Scan Info
        /// </summary>
        /// <param name="payload">GetScheduleScanRequest json string</param>
        /// <returns></returns>
        public string GetScheduleScanInfo(string payload)
        {
            try
            {
                LogUtil.Logger.Info(payload);
                PayloadValidation.ThrowIfNotValid<GetScheduleScanRequest>(payload, false);
                var scheduleScanRequest = SerializeUtil.Serialization<GetScheduleScanRequest>.FromJson(payload);
                // The stored schedule is a single value not keyed by schedule type, so every
                // ScheduleType request returns the same Information; it is null when nothing is
                // stored.
                var infoJson = _addinSettingsManager.GetScanSchedule();
                var info = !string.IsNullOrEmpty(infoJson) ? SerializeUtil.Serialization<ScheduleScanInformation>.FromJson(infoJson) : null;
                var output = new GetScheduleScanResponse
                {
                    NextRunTime = _eventHelperWrapper.GetNextRunTime(scheduleScanRequest.ScheduleType.ToTaskSchedulerName()),
                    Information = info
                };
                LogUtil.Logger.Info(output.NextRunTime.ToString());
                return output.ToJson();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("[GetScheduleScanInfo] - Exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Delete Schedule Scan
        /// </summary>
        /// <param name="payload">DeleteScheduleScanRequest json string</param>
        /// <param name="deleteScheduleInfo">Indicates whether the schedule should be deleted for current user</param>
        /// <returns></returns>
        public string DeleteScheduleScan(string payload, bool deleteScheduleInfo = true)
        {
            try
            {
                LogUtil.Logger.Info(payload);
                PayloadValidation.ThrowIfNotValid<DeleteScheduleScanRequest>(payload, false);
                var output = new DeleteScheduleScanResponse
                {
                    Success = false
                };
                var request = SerializeUtil.Serialization<DeleteScheduleScanRequest>.FromJson(payload);
                // Unregistration is keyed only by the task scheduler name for the request's
                // ScheduleType, and its result alone decides Success.
                var result = _eventHelperWrapper.UnRegisterScheduleEvent(request.ScheduleType.ToTaskSchedulerName());
                output.Success = result == ScheduleScanConstants.EVENT_SUCCESS;
                // Stored settings are cleared whether or not unregistering succeeded.
                // DeletePostponedSchedule passes false so removing the temporary schedule keeps
                // the saved one.
                if (deleteScheduleInfo)
                {
                    _addinSettingsManager.ClearScanSchedule();
                }
                return output.ToJson();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("[DeleteScheduleScan] - Exception: " + ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Deletes scheduled scan on shell uninstall.
        /// </summary>
        /// <param name="eventArgs">The event args.</param>
        /// <returns> True if deleted</returns>
        public bool DeleteScheduleScanOnShellUninstall(AppxDeploymentEventArgs eventArgs)
        {
            LogUtil.Logger.Info("[DeleteScheduleScanOnShellUninstall] begin");
            LogUtil.Logger.Trace($"[DeleteScheduleScanOnShellUninstall] eventArgs.Trigger = [{eventArgs.Trigger}], " +
                $"eventArgs.AppxPfn = [{eventArgs.AppxPfn}]");
            try
            {
                // Only uninstall triggers lead to deletion; every other deployment trigger returns
                // false without touching any schedule.
                if (eventArgs.Trigger != AppxDeploymentTrigger.Uninstall)
                {
                    return false;
                }
                bool deleteScheduleScan = false;
                // Walks the three known schedule types and reuses one serialized delete request
                // per type for both the info lookup and the delete call.
                foreach (ScheduleType scheduleType in new ScheduleType[] { ScheduleType.Basic, ScheduleType.Updates, ScheduleType.TempPostpone })
                {
                    DeleteScheduleScanRequest deleteScheduleScanRequest = new DeleteScheduleScanRequest { ScheduleType = scheduleType };
                    string payloadJson = JsonConvert.SerializeObject(deleteScheduleScanRequest);
                    // Stays empty only when GetScheduleScanInfo throws, which the empty check
                    // below reads as no schedule of that type.
                    string getScheduleInfoOutput = string.Empty;
                    try
                    {
                        // The same JSON is passed here, where it is validated as a
                        // GetScheduleScanRequest.
                        getScheduleInfoOutput = GetScheduleScanInfo(payloadJson);
                    }
                    catch
                    {
                        LogUtil.Logger.Error($"Error while retrieving info for ScheduleScan (type {scheduleType}). It might not exist.");
                    }
                    if (String.IsNullOrEmpty(getScheduleInfoOutput))
                    {
                        LogUtil.Logger.Info($"No ScheduleScan (type {scheduleType}) found to delete.");
                    }
                    else
                    {
                        // Uses the default deleteScheduleInfo of true, so the stored schedule is
                        // cleared as well. An exception here skips any remaining types and reaches
                        // the outer catch, which returns false.
                        DeleteScheduleScan(payloadJson);
                        deleteScheduleScan = true;
                    }
                }

                // True when at least one type had its delete attempted, whatever the
                // unregistration result in the returned JSON.
                return deleteScheduleScan;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("Failed to delete ScheduleScan: " + ex.Message);
                return false;
            }
            finally
            {
                LogUtil.Logger.Info("[DeleteScheduleScanOnShellUninstall] end");
            }
        }

        /// <summary>
        /// Takes the specified scheduleScanType as argument to determine how to trigger the ScheduleScan.
        /// </summary>
        /// <param name="scheduleType">The schedule scan type.</param>
        public void TriggerScheduleScan(ScheduleType scheduleType)
        {
            LogUtil.Logger.Info($"[TriggerScheduleScan] Begin");
            LogUtil.Logger.Trace($"[TriggerScheduleScan] scheduleType = '{scheduleType}'");
            // Basic schedules only queue a message, while Updates and TempPostpone launch the scan
            // themselves. Any other value is logged as an error and nothing is triggered.
            switch (scheduleType)
            {
                case ScheduleType.Basic:
                    TriggerScheduleScanWithToastMessage();
                    break;
                case ScheduleType.Updates:
                case ScheduleType.TempPostpone:
                    TriggerScheduleScanDirectly();
                    break;
                default:
                    LogUtil.Logger.Error($"{scheduleType} is an invalid value for {nameof(scheduleType)}");
                    break;
            }
            LogUtil.Logger.Info($"[TriggerScheduleScan] End");
        }

        private void TriggerScheduleScanDirectly()
        {
            LogUtil.Logger.Info($"[TriggerScheduleScanDirectly] Begin");

            // Any temporary postponement schedule is removed first, with stored settings kept, so
            // it cannot fire again. If postponement is still needed, PostponeSchedule registers a
            // fresh one.
            DeletePostponedSchedule();

            // When postponing, the scan is not launched at all; only the one-hour temporary
            // schedule is created.
            if (ShouldPostponeSchedule())
            {
                LogUtil.Logger.Info("The scheduled scan shall be postponed.");
                PostponeSchedule();
                LogUtil.Logger.Info($"[TriggerScheduleScanDirectly] End");
                return;
            }

            string protocolArgument = _protocolService.ScheduleScanProtocol();
            // explorer.exe in the Windows folder is launched with the protocol argument, so
            // opening the scan is left to whatever handles that protocol in the user's session.
            string explorerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");

            // The launcher wrapper is disposed when the block ends, after the launched process has
            // been waited on.
            using (IProcessLauncherWrapper processLauncherWrapper = _processLauncherWrapperFactory.Create())
            {
                uint loggedInUserSessionId = processLauncherWrapper.GetLoggedInUserSessionId();
                LogUtil.Logger.Trace($"[TriggerScheduleScanDirectly] protocolArgument = [{protocolArgument}], " +
                                        $"loggedInUserSessionId = [{loggedInUserSessionId}], explorerPath = [{explorerPath}]");

                // Runs in the logged-in user's session with elevated set. A null result skips the
                // wait, and otherwise the call blocks until that process exits.
                IProcessWrapper protocolLauncher = processLauncherWrapper.LaunchUserProcessOnSession(explorerPath, protocolArgument, loggedInUserSessionId, null, elevated: true);
                protocolLauncher?.WaitForExit();
            }

            LogUtil.Logger.Info($"[TriggerScheduleScanDirectly] End");
            return;
        }

        private void DeletePostponedSchedule()
        {
            LogUtil.Logger.Info($"[DeletePostponedSchedule] Begin");
            DeleteScheduleScanRequest deleteScheduleScanRequest = new DeleteScheduleScanRequest
            {
                ScheduleType = ScheduleType.TempPostpone
            };

            string payloadJson = JsonConvert.SerializeObject(deleteScheduleScanRequest);
            LogUtil.Logger.Info($"[DeletePostponedSchedule] - Deleting schedule: {payloadJson}");

            // Passing false unregisters only the TempPostpone event and leaves the saved schedule
            // in settings intact.
            DeleteScheduleScan(payloadJson, false);
            LogUtil.Logger.Info($"[DeletePostponedSchedule] End");
            return;
        }

        private void PostponeSchedule()
        {
            LogUtil.Logger.Info($"[PostponeSchedule] Begin");
            // The postponed run is one hour from the wrapper's clock, which can move into the next
            // day. For example, Friday 23:30 becomes Saturday 00:30, giving "Saturday", "AM" and
            // "12:30".
            DateTime newTime = _dateTimeWrapper.Now.AddHours(1);

            // "dddd" with the invariant culture gives the English day name. If it or the "tt"
            // value names no enum member, TryParse leaves the default value.
            Enum.TryParse(newTime.ToString("dddd", CultureInfo.InvariantCulture), out ScheduleScanDaysOfWeek dayOfWeek);
            Enum.TryParse(newTime.ToString("tt", CultureInfo.InvariantCulture), out ScheduleScanTimeOfDay periodOfDay);

            // A weekly TempPostpone request at the computed day and time; it is removed again by
            // DeletePostponedSchedule the next time a direct trigger runs.
            ScheduleScanWeekRequest scheduleScanWeekRequest = new ScheduleScanWeekRequest
            {
                ScheduleType = ScheduleType.TempPostpone,
                IntervalFrequency = ScheduleScanIntervalFrequency.NweeksEveryweek,
                DayOfWeek = dayOfWeek,
                PeriodOfDay = periodOfDay,
                ExecutionTime = newTime.ToString("hh:mm", CultureInfo.InvariantCulture)
            };

            string payloadJson = JsonConvert.SerializeObject(scheduleScanWeekRequest);
            LogUtil.Logger.Info($"[PostponeSchedule] - Creating new schedule: {payloadJson}");
            
            // Passing false registers the temporary event without replacing the saved schedule in
            // settings.
            CreateScheduleScan(payloadJson, false);
            LogUtil.Logger.Info($"[PostponeSchedule] End");
            return;
        }

        private bool ShouldPostponeSchedule()
        {
            LogUtil.Logger.Info($"[ShouldPostponeSchedule] Begin");
            try
            {
                // Focus settings are only consulted on OS versions at or above the threshold
                // checked below; older versions never postpone.
                if (!IsWindows11_25H2())
                {
                    LogUtil.Logger.Info("Windows version prior to Windows 11 22H5. Returning false.");
                    return false;
                }

                FocusAssistService.FocusAssistState focusAssistState = _focusAssistService.GetFocusAssistState();
                // Only PriorityOnly and AlarmsOnly cause postponement; any other state falls
                // through to the focus mode check.
                FocusAssistService.FocusAssistState[] focusAssistStatesThatShouldPostpone = new FocusAssistService.FocusAssistState[]
                {
                    FocusAssistService.FocusAssistState.PriorityOnly,
                    FocusAssistService.FocusAssistState.AlarmsOnly
                };

                LogUtil.Logger.Info($"FocusAssist State (aka DND): {focusAssistState}");
                if (focusAssistStatesThatShouldPostpone.Contains(focusAssistState))
                {
                    LogUtil.Logger.Info("FocusAssist State (aka DND) is enabled. Returning true.");
                    return true;
                }

                // Checked only when the focus assist state alone did not decide, so either
                // condition on its own is enough to postpone.
                if (_focusAssistService.IsFocusModeActive())
                {
                    LogUtil.Logger.Info("Focus Mode is enabled. Returning true.");
                    return true;
                }
                return false;
            }
            finally
            {
                LogUtil.Logger.Info($"[ShouldPostponeSchedule] End");
            }
        }

        private bool IsWindows11_25H2()
        {
            LogUtil.Logger.Info($"[IsWindows11_25H2] Begin");

            // The threshold is compared component by component with System.Version ordering. For
            // example, 10.0.22631.0 is below 10.0.26200.0, so the result is false.
            Version windows11_25H2 = new Version(10, 0, 26200, 0);
            // Version.Parse throws when OsFullVersion is not a parsable version string, and that
            // exception leaves this method unhandled.
            Version osVersion = Version.Parse(_windowsInfo.OsFullVersion);
            bool isWindows11_25H2 = osVersion >= windows11_25H2;
            LogUtil.Logger.Info($"Windows version: [{osVersion}], is Win11 25H2 or newer: {isWindows11_25H2}");

            LogUtil.Logger.Info($"[IsWindows11_25H2] End");
            return isWindows11_25H2;
        }

        private void TriggerScheduleScanWithToastMessage()
        {
            LogUtil.Logger.Info($"[TriggerScheduleScanWithToastMessage] Begin");
            // Queues a message identified by the fixed identifier for the given package. The
            // boolean result is only logged, and a failure is neither retried nor reported to the
            // caller.
            if (MessagingHelper.QueueMessage("EDDF90E6-F31A-4A1E-AC72-143882AC0129", null,
                    "E046963F.EvritraCompanion_k1h2ywk1493x8"))
            {
                LogUtil.Logger.Info("Message queued successfully");
            }
            else
            {
                LogUtil.Logger.Info("Failed: unable to queue message");
            }
            LogUtil.Logger.Info($"[TriggerScheduleScanWithToastMessage] End");
        }
    }
}
