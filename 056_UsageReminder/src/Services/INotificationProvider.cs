using System.Collections.Generic;
using System.Threading.Tasks;
using UsageReminder.Model;

namespace UsageReminder.Services
{
    /// <summary>
    /// Interface for Notification Providers.
    /// </summary>
    public interface INotificationProvider
    {
        /// <summary>
        /// Method to check and Return List Of Eligible Notification Data
        /// </summary>
        Task<IEnumerable<Notification>> GetNotificationsAsync();
    }
}
