/*
 * Yields at most one EvritraID login notification per call. Each call waits on a one-slot
 * semaphore, so overlapping calls on one instance run in turn. It then builds a fresh
 * EvritraIDLoginAgent over the shared infoStack and asks for a notification only when ShouldRun
 * agrees. A result that is null or has a null Id is dropped. Exceptions are logged and appended to
 * infoStack, and the caller gets an empty list. The finally block flushes infoStack and releases
 * the semaphore on every path.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UsageReminder.Model;

namespace UsageReminder.Services.Providers
{
    public class EvritraIDLoginProvider : INotificationProvider
    {
        private readonly SemaphoreSlim _evritraIDLoginProviderSemaphore;
        private readonly InformationStack infoStack;
        public EvritraIDLoginProvider()
        {
            _evritraIDLoginProviderSemaphore = new SemaphoreSlim(1);
            infoStack = new InformationStack(Constants.EvritraID);
        }
        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            List<Notification> notificationToDisplay = new List<Notification>();
            try
            {
                await _evritraIDLoginProviderSemaphore.WaitAsync();
                EvritraIDLoginAgent evritraIDLoginAgent = new EvritraIDLoginAgent(infoStack);
                if (evritraIDLoginAgent.ShouldRun())
                {
                    Logger.Log(Logger.Level.Info, "EvritraID login GetNotification");
                    var notification = evritraIDLoginAgent.GetNotifications();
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
                _evritraIDLoginProviderSemaphore.Release();
            }
            return notificationToDisplay;
        }
    }
}
