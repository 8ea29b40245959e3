/*
 * Produces Alexa notifications by running an AlexaAgent through a fixed chain of checks: policy,
 * frequency, family name, country and language, drivers, then BIOS. It asks the agent for
 * notifications only when every check passes. A one-slot semaphore makes concurrent calls on the
 * same provider run one at a time. Every call shares the same InformationStack, so its diagnostic
 * messages pile up across calls. A failed check, a missing app local state folder or an exception
 * is recorded to both the stack and the logger, and the result is then null rather than an empty
 * list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UsageReminder.Model;
using Evritra.VantageService.Utilities.LogUtil;
using System.Threading;
using System.IO;
using System.Linq;
using Evritra.VantageService.Utilities.Addin;
using UsageReminder.Services;

namespace UsageReminder.Services.Providers
{
    /// <summary>
    /// Implementation for AlexaProvider.cs
    /// </summary>
    public class AlexaProvider : INotificationProvider
    {
        /// <summary>
        /// Its initial count is one, so only one GetNotificationsAsync body runs at a time on each
        /// instance.
        /// </summary>
        private readonly SemaphoreSlim _alexaProviderSemaphore;
        private readonly InformationStack infoStack;

        public AlexaProvider()
        {
            _alexaProviderSemaphore = new SemaphoreSlim(1);
            infoStack = new InformationStack(Constants.AlexaNotification);
        }
        /// <summary>
        /// This method will get notifications related to alexa drivers.
        /// </summary>
        /// <returns></returns>
        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            // Stays null on every path except the one where all checks pass, so callers must
            // handle a null result.
            List<Notification> notificationToDisplay = null;

            try
            {
                await _alexaProviderSemaphore.WaitAsync();

                // A new agent is created for each call, but it is built on the shared infoStack so
                // its messages land in the same diagnostics.
                var alexaAgent = new AlexaAgent(infoStack);

            if (Directory.Exists(Constants.AppLocalState))
            {
                // The else-if chain stops at the first failing check, and the later checks are not
                // evaluated.
                if (!alexaAgent.CheckPolicy())
                    {
                        infoStack.Append("AlexaProvider: CheckPolicy Failed ");
                        Logger.Log(Logger.Level.Error, "AlexaProvider: CheckPolicy Failed ");
                    }
                else if (!alexaAgent.CheckFrequency())
                {
                        infoStack.Append("AlexaProvider: CheckFrequency Failed  ");
                        Logger.Log(Logger.Level.Error, "AlexaProvider: CheckFrequency Failed ");
                }
                else if (!alexaAgent.CheckFamilyName(""))
                {
                        infoStack.Append("AlexaProvider:CheckFamilyName Failed  ");
                        Logger.Log(Logger.Level.Error, "AlexaProvider: CheckFamilyName Failed ");
                }
                else if (!alexaAgent.CheckCountryAndLanguage("", ""))
                {
                        infoStack.Append("AlexaProvider: CheckCountryAndLanguage Failed  ");
                        Logger.Log(Logger.Level.Error, "AlexaProvider: CheckCountryAndLanguage Failed ");
                }
                else if (!alexaAgent.CheckDrivers())
                {
                        infoStack.Append("AlexaProvider: CheckDrivers Failed  ");
                        Logger.Log(Logger.Level.Error, "AlexaProvider:CheckDrivers Failed ");
                }
                else if(!alexaAgent.CheckBios(""))
                    {
                        infoStack.Append("AlexaProvider: CheckBios Failed ");
                        Logger.Log(Logger.Level.Error, "AlexaProvider: CheckBios Failed ");
                }
                else
                {
                    notificationToDisplay = alexaAgent.GetNotifications();
                }
            }
            else
            {
                    infoStack.Append("AlexaProvider: AppLocalState is not exist ");
                    Logger.Log(Logger.Level.Error, "AlexaProvider: AppLocalState is not exist");
                }
            }
            catch (Exception e)
            {
                infoStack.Append("AlexaProvider: Unknown Exception: " + e.Message);
                Logger.Log(Logger.Level.Error, "AlexaProvider: Error while checking drivers, error message: " + e.Message);
            }
            finally
            {
                // Released in finally, so an exception in any check does not leave the semaphore
                // held and block later calls.
                _alexaProviderSemaphore.Release();
            }
            return notificationToDisplay;
        }
    }
}
