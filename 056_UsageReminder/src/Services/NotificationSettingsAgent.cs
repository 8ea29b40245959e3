/*
 * Keeps a per-notification display count in the registry through RegistryAgent, keyed by
 * notification ID. Reads fall back to 0 on any exception. IncrementDisplayCount reads the count,
 * adds one and writes the result back as text, logging rather than throwing when the write fails.
 */
using System;

using UsageReminder.Utilities;
using Evritra.VantageService.Utilities.LogUtil;

namespace UsageReminder.Services
{
    public class NotificationSettingsAgent
    {
        private RegistryAgent _registryAgent = new RegistryAgent();



        public int GetDisplayCount(string notificationId)
        {
            int count = 0;
            try
            {
                count = this._registryAgent.GetDisplayCount(notificationId);
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "Recommended Notifications : Exception caught while getting DisplayCount read time, error message: " + ex.Message);
                return count;
            }
            return count;
        }

        
        public void IncrementDisplayCount(string notificationId)
        {
            int count = GetDisplayCount(notificationId);
            // Example: a stored count of 2 is written back as "3". A failed read yields 0, so "1"
            // is written.
            count++;
            try
            {
                this._registryAgent.SetRegistryValues(notificationId, count.ToString());
            }
            catch (Exception ex)
            {
                Logger.Log(Logger.Level.Error, "Exception caught while setting NotificationId, error message: " + ex.Message);
            }
        }
    }
}
