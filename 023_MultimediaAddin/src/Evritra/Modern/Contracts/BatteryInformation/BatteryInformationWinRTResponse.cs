using System.Collections.Generic;

namespace Evritra.Modern.Contracts.BatteryInformation
{
    /// <summary>
    /// Every battery of the machine, and whether the power driver could not be reached.
    /// </summary>
    public class BatteryInformationWinRTResponse
    {
        public List<BatteryInformationWinRT> BatteryList { get; set; } = new List<BatteryInformationWinRT>();

        public bool IsPowerDriverMissing { get; set; }
    }
}
