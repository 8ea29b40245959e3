using System.Threading.Tasks;
using UsageReminder.EServicesApi.Warranty.V1.Models;

namespace UsageReminder.EServicesApi.Warranty.V1.Interface
{
    /// <summary>
    /// Interface for Warranty
    /// </summary>
    public interface ISupportAPIWarranty
    {
        /// <summary>
        /// Gets the Warranty Status
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        Task<SupportAPIWarrantyStatus> GetWarrantyStatusAsync(string serialNumber);
        /// <summary>
        /// Wrappers to GetBasicSystemWarrantyStatus
        /// </summary>
        /// <param name="serialNumber">Serial Number of the machine</param>
        /// <returns>BasicSystemWarrantyStatus object.</returns>
        Task<BasicSystemWarrantyStatus> GetBasicWarrantyStatusAsync(string serialNumber);
    }
}
