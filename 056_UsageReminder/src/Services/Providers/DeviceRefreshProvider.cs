/*
 * Builds a device refresh notification when the agent allows it to run and the device age it
 * reports is older than the agent's threshold. The age is parsed with
 * Constants.DeviceRefreshDateFormat in the invariant culture. When a notification is produced, it
 * is added to the result and the agent is then told to record it in the registry. A one-slot
 * semaphore serializes calls on each instance, and the shared InformationStack is flushed with
 * PrintLogs at the end of every call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UsageReminder.Model;
using Evritra.VantageService.Utilities.LogUtil;
using System.Threading;
using System.Linq;

namespace UsageReminder.Services.Providers
{
    public class DeviceRefreshProvider : INotificationProvider
    {
        private readonly SemaphoreSlim _deviceRefreshProviderSemaphore;
        private readonly InformationStack infoStack;

        public DeviceRefreshProvider()
        {
            _deviceRefreshProviderSemaphore = new SemaphoreSlim(1);
            infoStack = new InformationStack(Constants.DeviceRefresh);
        }

        /// <summary>
        /// Implementation of DeviceRefresh Provider 
        /// </summary>
        /// <returns>Returns Notification object</returns>
        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            // Starts as an empty list, so the result is empty rather than null when nothing
            // qualifies or an exception occurs.
            List<Notification> notificationToDisplay = new List<Notification>();
            try
            {
                await _deviceRefreshProviderSemaphore.WaitAsync();
                var deviceRefreshAgent = new DeviceRefreshAgent(infoStack);

                if (deviceRefreshAgent.ShouldRun())
                {
                    string deviceAge = deviceRefreshAgent.GetDeviceRefreshAge();
                    // A null or empty age skips the rest without any message; only a parse failure
                    // or a date that is not old enough leaves a log entry.
                    if (!string.IsNullOrEmpty(deviceAge))
                    {
                        DateTime dt;

                        if (DateTime.TryParseExact(deviceAge, Constants.DeviceRefreshDateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt))
                        {
                            if (deviceRefreshAgent.IsSystemOlderThanThreshold(dt))
                            {
                                Notification notification = deviceRefreshAgent.GetNotification();
                                notificationToDisplay.Add(notification);
                                // Called only after the notification has been added, so the
                                // registry is not updated when GetNotification throws.
                                deviceRefreshAgent.NotifyRegistry();
                            }
                            else
                            {
                                Logger.Log(Logger.Level.Information, "Device Refresh: The system is not older for Device Refresh Notification");
                                infoStack.Append( "The system is not older for Device Refresh Notification");

                            }
                        }
                        else
                        {
                            Logger.Log(Logger.Level.Information, "Device Refresh: Error Converting DateTime");
                            infoStack.Append("Error Converting DateTime in DeviceRefresh Provider");
                            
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
                // Printed before the semaphore is released, so one call's output is complete
                // before the next call can append to the shared stack.
                infoStack.PrintLogs();
                _deviceRefreshProviderSemaphore.Release();
            }
            return notificationToDisplay;
        }
    }
}
