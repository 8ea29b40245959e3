/*
 * Collects toast notifications from a fixed set of providers and sends them one at a time, but
 * only when no group policy values are present. GetNotificationsToDisplayAsync first calls
 * ShouldRun, then awaits each provider in registration order and gathers the results into an
 * instance list. It then hands off to GenerateToastMessage, which sends each entry with a
 * one-second pause. A failing provider or send is logged and skipped so the rest still run.
 */
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using UsageReminder.Model;
using UsageReminder.Services.Providers;
using UsageReminder.Utilities;

namespace UsageReminder.Services
{
    public class NotificationManager
    {


        private List<INotificationProvider> Providers { get => this.lstProviders; }
        /// <summary>
        /// Results accumulate here for the life of the instance; nothing in this class removes
        /// entries.
        /// </summary>
        private List<Notification> lstNotifications = new List<Notification>();

        private List<INotificationProvider> lstProviders = new List<INotificationProvider>();

        public NotificationManager()
        {
            // Registration order is the order in which providers are queried, and so the order in
            // which their toasts are sent.
            this.lstProviders.Add(new InactiveUserProvider());
            this.lstProviders.Add(new WarrantyProvider());
            this.lstProviders.Add(new AlexaProvider());
            this.lstProviders.Add(new EvritraIDLoginProvider());
            Logger.Log(Logger.Level.Debug, "add privacy provider");
            this.lstProviders.Add(new PrivacyProvider());
        }

        public async Task GetNotificationsToDisplayAsync()
        {
            if (this.ShouldRun())
            {
                foreach (INotificationProvider provider in this.Providers)
                {
                    try
                    {
                        // Providers are awaited one after another, not in parallel. A null or
                        // empty result adds nothing.
                        IEnumerable<Notification> providerNotifications = await provider.GetNotificationsAsync();
                        if (providerNotifications != null && providerNotifications.Any())
                        {
                            lstNotifications.AddRange(providerNotifications);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.Level.Error, "Recommended Notifications : An error occured adding toast message to list: " + ex.Message + ", provider: " + provider.ToString());
                    }
                }
                //Render Toast Message
                await GenerateToastMessage();


            }



        }

        private async Task GenerateToastMessage()
        {
            if (lstNotifications.Any())
            {
                foreach (var notification in lstNotifications)
                {
                    try
                    {
                        if (notification != null)
                        {
                            ToastMessageSender.SendNotification(notification);
                        }
                        // The one-second delay follows every entry, null ones included, so n
                        // entries take about n seconds.
                        await Task.Delay(1000);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log(Logger.Level.Error, "Recommended Notifications : An error occured while rendering the toast message: " + ex.Message + ", notification id: " + notification.Id);
                    }

                }

            }
            else
            {
                Logger.Log(Logger.Level.Debug, "Recommended Notifications : There are no Toast Messages");
            }
        }

        public bool ShouldRun()
        {
            bool shouldRun = false;
            RegistryAgent agent = new RegistryAgent();
            // Any policy value at all blocks the run. Only a missing container, a null value list
            // or an empty one lets it proceed.
            IContainer policies = agent.GetADRegistry();
            if (policies != null)
            {
                IEnumerable<IContainerValue> policyValues = policies.GetValues(false);
                // Checking Group Policy
                if (policyValues == null)
                {
                    shouldRun = true;
                }
                else if (policyValues != null && policyValues.Count() == 0)
                {
                    shouldRun = true;
                }
                else
                {
                    Logger.Log(Logger.Level.Debug, "Notification Manager : Policies are set for this machine");
                }
            }
            else
            {
                shouldRun = true;
            }


            return shouldRun;
        }
    }


}
