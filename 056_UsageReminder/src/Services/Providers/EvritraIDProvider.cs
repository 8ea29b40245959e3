/*
 * Returns the EvritraID notification, if any, as a list of zero or one items. A one-slot semaphore
 * serializes calls on the same instance, and each call creates a new EvritraIDAgent over the
 * shared infoStack. The agent is asked for a notification only if ShouldRun passes, and results
 * that are null or lack an Id are discarded. An exception yields an empty list after being logged
 * and appended. The finally block flushes infoStack and releases the semaphore.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UsageReminder.Model;

namespace UsageReminder.Services.Providers
{
    public class EvritraIDProvider : INotificationProvider
    {
        private readonly SemaphoreSlim _evritraIDProviderSemaphore;
        private readonly InformationStack infoStack;
        public EvritraIDProvider()
        {
            _evritraIDProviderSemaphore = new SemaphoreSlim(1);
            infoStack = new InformationStack(Constants.EvritraID);
        }

        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            List<Notification> notificationToDisplay = new List<Notification>();
            try
            {
                await _evritraIDProviderSemaphore.WaitAsync();
                EvritraIDAgent evritraIDAgent = new EvritraIDAgent(infoStack);
                if (evritraIDAgent.ShouldRun())
                {
                    var notification = evritraIDAgent.GetNotifications();
                    if (notification != null && notification.Id != null)
                    {
                        notificationToDisplay.Add(notification);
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
                infoStack.PrintLogs();
                _evritraIDProviderSemaphore.Release();
            }

            return notificationToDisplay;
        }
    }
}
