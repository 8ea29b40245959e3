using System.Collections.Generic;

namespace Evritra.Modern.Contracts.BatteryInformation
{
    /// <summary>
    /// One battery as the support pages show it: capacities from Windows' battery report, the
    /// rest from the power driver.
    /// </summary>
    public class BatteryInformationWinRT
    {
        public int ChargeStatus { get; set; }
        public int? RemainingCapacity { get; set; }
        public int? FullChargeCapacity { get; set; }
        public int Voltage { get; set; }
        public int Wattage { get; set; }
        public int Temperature { get; set; }
        public int CycleCount { get; set; }
        public string ManufactureName { get; set; }
        public string ManufactureDate { get; set; }
        public string FirstUsedDate { get; set; }
        public string BarCodingNumber { get; set; }
        public string DeviceChemistry { get; set; }
        public int? DesignCapacity { get; set; }
        public int DesignVoltage { get; set; }
        public string FirmwareVersion { get; set; }
        public bool IsExpressCharging { get; set; }
        public int BatteryHealth { get; set; }
        public List<string> BatteryCondition { get; set; }
        public string AcAdapterStatus { get; set; }
        public string AcAdapterType { get; set; }
        public int AcWattage { get; set; }
        public string FruPart { get; set; }
        public int ChargeCompletionTime { get; set; }
        public bool IsDlsPiCapable { get; set; }
        public bool IsTemporaryChargeMode { get; set; }
        public int RemainingTime { get; set; }
        public int RemainingPercent { get; set; }
        public int? LifePercent { get; set; }
        public bool WinrtReportNull { get; set; }
    }
}
