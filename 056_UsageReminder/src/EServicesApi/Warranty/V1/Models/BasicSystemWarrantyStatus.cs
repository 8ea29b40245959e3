using System;

namespace UsageReminder.EServicesApi.Warranty.V1.Models
{
    /// <summary>
    /// A machine's warranty in short: when the last period ends, whether any period was bought on
    /// top of the base warranty, and whether the periods leave a gap.
    /// </summary>
    public class BasicSystemWarrantyStatus
    {
        public enum WarrantyStatus
        {
            InWarranty,
            Expired,
            GapInWarranty
        }

        public DateTime ExpirationDate { get; set; }

        public bool IsWarrantyExtended { get; set; }

        public WarrantyStatus Status { get; set; }
    }
}
