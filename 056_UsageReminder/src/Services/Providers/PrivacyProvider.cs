/*
 * Shows at most one privacy notification per call. It checks the scenarios in a fixed priority
 * order and stops at the first whose Should...Run check passes. The calls are serialized by a
 * one-slot semaphore and run through a fresh PrivacyAgent over the shared infoStack. Each scenario
 * is requested by its id string through the same GetNotifications call. Exceptions are logged and
 * appended to infoStack, leaving an empty list, and the finally block flushes infoStack and
 * releases the semaphore.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UsageReminder.Model;

namespace UsageReminder.Services.Providers
{
    public class PrivacyProvider : INotificationProvider
    {
        private readonly SemaphoreSlim _privacyProviderSemaphore;
        private readonly InformationStack infoStack;
        public PrivacyProvider()
        {
            _privacyProviderSemaphore = new SemaphoreSlim(1);
            infoStack = new InformationStack(Constants.Privacy);
        }
        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            var notificationToDisplay = new List<Notification>();
            try
            {
                // This log line is written before the semaphore wait, so it appears even while
                // another call holds the slot.
                Logger.Log(Logger.Level.Info, "Check privacy notification.");
                await _privacyProviderSemaphore.WaitAsync();
                var privacyAgent = new PrivacyAgent(infoStack);
                // Set once a scenario's check passes; every later block tests it and skips its
                // check, so lower-priority checks are not evaluated.
                var needShowOneNotificationForThisInvoke = false;
                // Currently, we just need show one privacy notification at one time.
                // The priority of this privacy scenarios are:
                // 1. Calculating score (D971231A-2525-45DB-8372-5A2AFFD024E3)
                // 2. Taking control (DF7DC35F-32E6-4CCD-8962-8DB854A76EF2)
                // 3. Breach account (863A8C52-30EB-4BEA-8B40-5DBCD354FDFA)
                // 4. Tracking tool (97501F0D-DE1C-4274-B518-E8D745C193C9)
                // 5. Password manager (29E9679E-5147-46FD-9C45-A7A52ECCAC34)
                if (privacyAgent.ShouldCalculateScoreRun())
                {
                    needShowOneNotificationForThisInvoke = true;
                    Logger.Log(Logger.Level.Info, "Show privacy calculate score message.");
                    // The flag is already set here, so if this returns null or a notification
                    // without an Id, nothing is shown. The call does not fall through to the next
                    // scenario either.
                    var notification = privacyAgent.GetNotifications("D971231A-2525-45DB-8372-5A2AFFD024E3");
                    if (notification != null && notification.Id != null)
                    {
                        notificationToDisplay.Add(notification);
                    }
                }

                // Reached with the flag still false only when the calculate-score check failed.
                // The same gate repeats for each lower-priority scenario.
                if (!needShowOneNotificationForThisInvoke)
                {
                    if (privacyAgent.ShouldTakeControlRun())
                    {
                        needShowOneNotificationForThisInvoke = true;
                        Logger.Log(Logger.Level.Info, "Show privacy taking control message.");
                        var notification = privacyAgent.GetNotifications("DF7DC35F-32E6-4CCD-8962-8DB854A76EF2");
                        if (notification != null && notification.Id != null)
                        {
                            notificationToDisplay.Add(notification);
                        }
                    }
                }

                if (!needShowOneNotificationForThisInvoke)
                {
                    if (privacyAgent.ShouldBreachAccountRun())
                    {
                        needShowOneNotificationForThisInvoke = true;
                        Logger.Log(Logger.Level.Info, "Show privacy breach account message.");
                        var notification = privacyAgent.GetNotifications("863A8C52-30EB-4BEA-8B40-5DBCD354FDFA");
                        if (notification != null && notification.Id != null)
                        {
                            notificationToDisplay.Add(notification);
                        }
                    }
                }

                if (!needShowOneNotificationForThisInvoke)
                {
                    if (privacyAgent.ShouldTrackingToolRun())
                    {
                        needShowOneNotificationForThisInvoke = true;
                        Logger.Log(Logger.Level.Info, "Show privacy tracking tool message.");
                        var notification = privacyAgent.GetNotifications("97501F0D-DE1C-4274-B518-E8D745C193C9");
                        if (notification != null && notification.Id != null)
                        {
                            notificationToDisplay.Add(notification);
                        }
                    }
                }

                if (!needShowOneNotificationForThisInvoke)
                {
                    // Last in priority: it is checked only when all four earlier checks returned
                    // false.
                    if (privacyAgent.ShouldPasswordRun())
                    {
                        needShowOneNotificationForThisInvoke = true;
                        Logger.Log(Logger.Level.Info, "Show privacy password message.");
                        var notification = privacyAgent.GetNotifications("29E9679E-5147-46FD-9C45-A7A52ECCAC34");
                        if (notification != null && notification.Id != null)
                        {
                            notificationToDisplay.Add(notification);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, ex.Message);
                infoStack.Append(ex.Message);
            }
            finally
            {
                // Runs on success and on error, so the log lines from this call are flushed before
                // the next waiting call starts.
                infoStack.PrintLogs();
                _privacyProviderSemaphore.Release();
            }
            return notificationToDisplay;
        }
    }
}
