/*
 * Gets sweepstakes notifications from a fresh EvritraSweepstakesAgent each call, after a one-slot
 * semaphore lets only one call per instance proceed. Nothing is fetched unless ShouldRun passes.
 * Errors are logged and appended to infoStack, and infoStack is flushed before the semaphore is
 * released.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UsageReminder.Model;

namespace UsageReminder.Services.Providers
{
    public class EvritraSweeptakesProvider : INotificationProvider
    {
        private readonly SemaphoreSlim _evritraSweeptakesProviderSemaphore;
        private readonly InformationStack infoStack;

        public EvritraSweeptakesProvider()
        {
            _evritraSweeptakesProviderSemaphore = new SemaphoreSlim(1);
            infoStack = new InformationStack(Constants.EvritraSweepstakes);
        }

        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            List<Notification> notificationToDisplay = new List<Notification>();
            try
            {
                await _evritraSweeptakesProviderSemaphore.WaitAsync();

                EvritraSweepstakesAgent evritraSweepstakesAgent = new EvritraSweepstakesAgent(infoStack);

                if (evritraSweepstakesAgent.ShouldRun())
                {
                    // The agent's list replaces the empty one wholesale, so no null or Id
                    // filtering happens here, unlike the EvritraID providers.
                    notificationToDisplay = evritraSweepstakesAgent.GetNotifications();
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
                _evritraSweeptakesProviderSemaphore.Release();
            }

            return notificationToDisplay;
        }
    }
}
