/*
 * Keeps the remaining defer count as a string value under one HKLM registry key, with the policy
 * DeferLimit as fallback. GetDeferCounter first runs CheckPolicyUpdate, which compares the current
 * limit with a copy stored beside the counter; on a change the counter is deleted so the new limit
 * applies. DecrementDeferCounter reads through GetDeferAttempt and writes back one less.
 * Initialize, run from the base constructor, creates a defer task whose time was left in the
 * registry, then deletes that marker.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.RegistryUtil;
using Evritra.VantageService.Utilities.EventHub.Subscription;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

using GarneVel.SystemUpdateAddin.ScheduleUpdate;

namespace GarneVel.SystemUpdateAddin.Defer
{
    public class DeferUpdatesAgentLE : DeferUpdatesAgent
    {
        /// <summary>
        /// Every value below lives under this key; ClearDeferSettings deletes the key together with
        /// all of them.
        /// </summary>
        const string HKLM_DEFER_PATH = @"HKLM\SOFTWARE\Evritra\SystemUpdateAddin\Defer";
        const string HKLM_DEFER_ATTEMPTS_VALUE = "DeferAttemptsRemaining";

        /// <summary>
        /// Last policy limit seen, used only to detect that the policy changed.
        /// </summary>
        const string HKLM_ORIGINAL_DEFER_LIMIT = "OriginalDeferLimit";
        const string HKLM_NEED_CREATE_DEFER_TASK_SCHEDULER = "NeedCreateTaskScheduler";

        public DeferUpdatesAgentLE(IRegistryQuery registryQuery, IADPolicyAgentWrapper adPolicyAgentWrapper, IConfigScheduleTaskSubscription configScheduleTaskSubscription)
            : base(registryQuery, configScheduleTaskSubscription, adPolicyAgentWrapper)
        {
        }

        public override uint? GetDeferCounter()
        {
            Logger.Info("DeferUpdatesAgentLE - GetDeferCounter");
            uint? result = null;
            try
            {
                var regValue = string.Empty;

                // Example: counter stored as 1, policy limit changed from 3 to 5; the counter is
                // deleted, regValue stays empty, and the result is 5.
                var isPolicyUpdated = CheckPolicyUpdate();

                if (isPolicyUpdated)
                {
                    RegistryQuery.DeleteValue(HKLM_DEFER_PATH, HKLM_DEFER_ATTEMPTS_VALUE, false);
                }
                else
                {
                    regValue = RegistryQuery.QueryValue(HKLM_DEFER_PATH, HKLM_DEFER_ATTEMPTS_VALUE, false);
                }
                Logger.Info($"DeferUpdatesAgentLE - GetDeferCounter - IsPolicyUpdated: {isPolicyUpdated} - RegValue:{regValue}");

                // A value that is not a valid uint, such as "-1" or "abc", falls back to the
                // policy limit just like a missing one.
                if (!string.IsNullOrEmpty(regValue) && uint.TryParse(regValue, out var counter))
                {
                    result = counter;
                }
                else
                {
                    result = AdPolicyAgentWrapper.DeferLimit;
                }
            }
            catch (Exception ex)
            {
                // Any exception leaves result null, which GetDeferAttempt then replaces with the
                // policy limit when it has one.
                Logger.Info("DeferAttemptsRemaining exception: " + ex.Message.ToString());
            }

            Logger.Info($"DeferUpdatesAgentLE - GetDeferCounter - Result:{result}");
            return result;
        }

        public override uint? GetDeferAttempt()
        {
            Logger.Info("DeferUpdatesAgentLE - GetDeferAttempt");
            uint? attempts = null;

            uint? maxAttempts = AdPolicyAgentWrapper.DeferLimit;
            uint? savedAttempts = GetDeferCounter();
            // Because GetDeferCounter already falls back to DeferLimit, the second branch applies
            // only when it returned null after an exception.
            if (savedAttempts.HasValue)
            {
                attempts = savedAttempts;
            }
            else if (maxAttempts.HasValue)
            {
                attempts = maxAttempts;
            }

            Logger.Info($"DeferUpdatesAgentLE - GetDeferAttempt - attempts: {attempts} - savedAttempts: {savedAttempts} - maxAttempts: {maxAttempts}");
            return attempts;
        }

        public override void DecrementDeferCounter()
        {
            var deferCounter = GetDeferAttempt();
            Logger.Info($"DeferUpdatesAgentLE - DecrementDeferCounter - deferCounter: {deferCounter}");
            if (deferCounter.HasValue)
            {
                // Example: 2 attempts left becomes 1. With no saved count and no policy limit
                // nothing is written.
                deferCounter -= 1;
                try
                {
                    RegistryQuery.WriteValue(HKLM_DEFER_PATH, HKLM_DEFER_ATTEMPTS_VALUE, deferCounter, false, RegistryValueType.REG_SZ);
                }
                catch (Exception exception)
                {
                    // A failed write is only logged; the old count stays, so this defer is not
                    // counted.
                    Logger.Warn("DecrementDeferCounter writing new value of DeferAttemptsRemaining exception: " + exception.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Removes only the counter, so the next GetDeferCounter returns the policy limit; the
        /// stored original limit stays.
        /// </summary>
        public override void Clear()
        {
            try
            {
                RegistryQuery.DeleteValue(HKLM_DEFER_PATH, HKLM_DEFER_ATTEMPTS_VALUE, false);
                Logger.Info("Clear DeferAttemptsRemaining register");
            }
            catch (Exception ex)
            {
                Logger.Warn("Clear DeferAttemptsRemaining register error: " + ex.Message.ToString());
            }
        }

        public override void CreateTaskScheduler(string scheduledTime)
        {
            Logger.Info("DeferUpdatesAgentLE - CreateTaskScheduler");
            // The CREATEDEFER verb and the time string are handed to the task subscription to
            // build the defer task.
            string[] args = new string[] { "CREATEDEFER" , scheduledTime};
            ConfigScheduleTaskSubscription.Run(args);
        }

        public override void ClearDeferSettings()
        {
            RegistryQuery.DeleteKey(HKLM_DEFER_PATH, false);
        }

        protected override void Initialize()
        {
            try
            {
                Logger.Info("DeferUpdatesAgentLE - Initalize");

                base.Initialize();

                var needCreateTaskSchedulers = RegistryQuery.QueryValue(HKLM_DEFER_PATH, HKLM_NEED_CREATE_DEFER_TASK_SCHEDULER, false);
                // A non-blank marker value is passed on as the scheduled time of the defer task.
                if (!string.IsNullOrWhiteSpace(needCreateTaskSchedulers))
                {
                    CreateTaskScheduler(needCreateTaskSchedulers);
                }
                // The marker is removed whether or not it was set, so it triggers one task
                // creation; if CreateTaskScheduler throws, this delete is skipped and the marker
                // remains for the next construction.
                RegistryQuery.DeleteValue(HKLM_DEFER_PATH, HKLM_NEED_CREATE_DEFER_TASK_SCHEDULER, false);
            }
            catch (Exception ex)
            {
                Logger.Warn("DeferUpdatesAgentLE - Initialize - " + ex.Message);
            }
        }

        /// <summary>
        /// Returns true and refreshes or deletes the stored copy when the current limit's string
        /// differs from it; any exception returns false, so the saved counter is kept.
        /// </summary>
        private bool CheckPolicyUpdate()
        {
            var isPolicyUpdated = false;

            try
            {
                Logger.Info("DeferUpdatesAgentLE - CheckPolicyUpdate");
                string originalDeferLimit = AdPolicyAgentWrapper.DeferLimit?.ToString();
                var previousValue = RegistryQuery.QueryValue(HKLM_DEFER_PATH, HKLM_ORIGINAL_DEFER_LIMIT, false);

                Logger.Info("DeferUpdatesAgentLE - CheckPolicyUpdate - deferLimit: " + originalDeferLimit + " - previousValue:" + previousValue);

                if (originalDeferLimit != previousValue)
                {
                    if (string.IsNullOrWhiteSpace(originalDeferLimit))
                    {
                        RegistryQuery.DeleteValue(HKLM_DEFER_PATH, HKLM_ORIGINAL_DEFER_LIMIT, false);
                    }
                    else
                    {
                        RegistryQuery.WriteValue(HKLM_DEFER_PATH, HKLM_ORIGINAL_DEFER_LIMIT, originalDeferLimit, false, RegistryValueType.REG_SZ);
                    }
                    isPolicyUpdated = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"CheckPolicyUpdate - Error: {ex.Message}");
            }

            Logger.Info($"DeferUpdatesAgentLE - CheckPolicyUpdate - isPolicyUpdated: {isPolicyUpdated}");
            return isPolicyUpdated;
        }
    }
}
