/*
 * Builds a warranty-expiry notification when the warranty has not been extended and its end date
 * falls within the agent's window. Each call passes a one-slot semaphore and uses a fresh
 * WarrantyAgent over the shared infoStack. The call needs ShouldRun and WarrantyCheckSupported to
 * pass, then fetches the expiration date without cache. It re-checks the extension flag and asks
 * DoesWarrantyExpiresSoon. Every skipped path logs its reason and appends it to infoStack, and the
 * display count rises as soon as a notification is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;
using UsageReminder.Model;

namespace UsageReminder.Services.Providers
{
    public class WarrantyProvider : INotificationProvider
    {
        private readonly SemaphoreSlim _warrantyProviderSemaphore;
        private readonly InformationStack infoStack;
        public WarrantyProvider()
        {
            _warrantyProviderSemaphore = new SemaphoreSlim(1);
            infoStack = new InformationStack(Constants.WarrantyNotification);

        }
        public async Task<IEnumerable<Notification>> GetNotificationsAsync()
        {
            List<Notification> notificationToDisplay = new List<Notification>();

            try
            {
                await _warrantyProviderSemaphore.WaitAsync();
                WarrantyAgent warrantyAgent = new WarrantyAgent(infoStack);

                // Short-circuit: WarrantyCheckSupported is not called when ShouldRun fails, and a
                // failure here adds nothing to infoStack.
                if (warrantyAgent.ShouldRun() && warrantyAgent.WarrantyCheckSupported())
                {
                    bool isWarrantyAlreadyExtended = warrantyAgent.IsExtendedWarrantySet();
                    if (!isWarrantyAlreadyExtended)
                    {
                        // The date is fetched fresh, bypassing any cached value, and the extension
                        // flag is read again afterwards. If it now reports extended, the re-check
                        // branch logs and nothing is shown.
                        var warrantyExpirationDate = await warrantyAgent.GetWarrantyExpirationDateAsync(useCacheIfAvaialble: false);
                        isWarrantyAlreadyExtended = warrantyAgent.IsExtendedWarrantySet();
                        // A null date with an extended warranty goes to the re-check branch, not
                        // the null-date branch, because that branch is tested first.
                        if (warrantyExpirationDate != null && !isWarrantyAlreadyExtended)
                        {
                            DateTime tmpDate = default(DateTime);
                            // The result of TryParse is ignored: an unparsable date leaves tmpDate
                            // at DateTime.MinValue, which is still passed to
                            // DoesWarrantyExpiresSoon.
                            DateTime.TryParse(warrantyExpirationDate.ToString(), out tmpDate);
                            if (warrantyAgent.DoesWarrantyExpiresSoon(tmpDate))
                            {
                                // The notification is added without a null check, so whatever
                                // GetNotification returns, null included, goes into the list.
                                var notification = warrantyAgent.GetNotification();
                                notificationToDisplay.Add(notification);
                                // Counted right away, unlike InactiveUserProvider, which defers
                                // counting to the Queued callback.
                                warrantyAgent.IncrementDisplayCount();
                            }
                            else
                            {
                                Logger.Log(Logger.Level.Info,
                                    "Warranty Notification: The number of days Warranty Expires doesn't fall between the limits");
                                infoStack.Append(
                                    "The number of days Warranty Expires doesn't fall between the limits");
                            }
                        }
                        else if (isWarrantyAlreadyExtended)
                        {
                            Logger.Log(Logger.Level.Info,
                                "Warranty Notification: Re-Checking: Warranty is already extended");
                            infoStack.Append("Re-Checking: Warranty is already extended");
                        }
                        else
                        {
                            Logger.Log(Logger.Level.Info,
                                "Warranty Notification: WarrantyExpiration Date is null");
                            infoStack.Append("WarrantyExpiration Date is null");
                            
                        }
                    }
                    else
                    {
                        Logger.Log(Logger.Level.Info,
                           "Warranty Notification: Warranty is already extended");
                        infoStack.Append("Warranty is already extended");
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
                _warrantyProviderSemaphore.Release();
            }
            return notificationToDisplay;
        }
    }
}
