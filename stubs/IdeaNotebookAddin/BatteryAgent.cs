// Stand-in for IdeaPowerAgent.BatteryAgent, the vendor battery library that talks to the
// EnergyDrv driver. It reads this machine's batteries and mains adapter from Linux's
// /sys/class/power_supply and otherwise answers as a machine without that driver: no
// capabilities, no charge modes, nothing set. Compiled into IdeaNotebookAddin (which holds the contract types it
// returns), so it builds only there (IDEA_NOTEBOOK_ADDIN).
#if IDEA_NOTEBOOK_ADDIN
using System;
using System.IO;
using System.Linq;
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Contracts.BatteryManagement;

namespace IdeaPowerAgent
{
    public class BatteryAgent
    {
        private static readonly BatteryAgent instance = new BatteryAgent();

        public static BatteryAgent GetInstance()
        {
            return instance;
        }

        public Evritra.Modern.Contracts.BatteryInformation.CapabilityResponse GetBatteryInformationCapability()
        {
            return new Evritra.Modern.Contracts.BatteryInformation.CapabilityResponse { Capabilities = 0 };
        }

        public static string PowerSupplyRoot { get; set; } = "/sys/class/power_supply";

        /// <summary>
        /// Each battery (type "Battery"): charging state, charge left and full charge against design.
        /// </summary>
        public BatteryInformationResponse GetBatteryInformation()
        {
            var batteries = Directory.Exists(PowerSupplyRoot) ? Directory.GetDirectories(PowerSupplyRoot).OrderBy(d => d).Where(d => Read(d, "type") == "Battery") : new string[0];
            return new BatteryInformationResponse
            {
                BatteryInformationList = batteries.Select(b => new BatteryInformation
                {
                    ChargeStatus = Read(b, "status") == "Charging" ? BatteryChargeStatusType.BATTERY_CHARGE
                        : Read(b, "status") == "Discharging" ? BatteryChargeStatusType.BATTERY_DISCHARGE : BatteryChargeStatusType.NO_ACTIVITY,
                    RemainingPercent = int.TryParse(Read(b, "capacity"), out int capacity) ? capacity : (int?)null,
                    LifePercent = double.TryParse(Read(b, "energy_full") ?? Read(b, "charge_full"), out double full)
                        && double.TryParse(Read(b, "energy_full_design") ?? Read(b, "charge_full_design"), out double design) && design > 0
                        ? (int)Math.Round(100 * full / design) : (int?)null
                }).ToArray()
            };
        }

        private static string Read(string supply, string name)
        {
            string file = Path.Combine(supply, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }

        public Evritra.Modern.Contracts.BatteryManagement.CapabilityResponse GetBatteryManagementCapability()
        {
            return new Evritra.Modern.Contracts.BatteryManagement.CapabilityResponse { Capabilities = 0 };
        }

        public BatteryMgmtResponse GetBatteryStatus() { return new BatteryMgmtResponse(); }

        public BatteryMgmtResponse GetBatteryChargeMode() { return new BatteryMgmtResponse(); }

        public BatteryMgmtResponse SetBatteryChargeMode(BatteryMgmtRequest request) { return new BatteryMgmtResponse(); }

        public BatteryMgmtResponse GetBatteryTemporaryMode() { return new BatteryMgmtResponse(); }

        public BatteryMgmtResponse GetBatteryNightChargeMode() { return new BatteryMgmtResponse(); }

        public BatteryMgmtResponse SetBatteryNightChargeMode(BatteryMgmtRequest request) { return new BatteryMgmtResponse(); }

        public void RestoreNightChargeMode() { }

        public void RestoreChargeMode() { }

        public void BatteryChargeModeRestoreDefault() { }

        public bool IsVantageInstalled() { return false; }

        public bool IsVantageOrLeInstalled() { return false; }

        public bool IsEmDriverInstalled() { return false; }

        public bool DoesBiosSupportRapidCharge() { return false; }

        public bool DoesSupportRapidChargeMode() { return false; }

        public bool DoesSupportConservationMode() { return false; }

        public bool DoesSupportConservationModeFromList() { return false; }

        /// <summary>
        /// Mains adapter online, read from the kernel's power-supply class; a machine without
        /// one (a desktop) is on AC.
        /// </summary>
        public bool IsACIn()
        {
            if (!Directory.Exists(PowerSupplyRoot))
            {
                return true;
            }
            bool hasMains = false;
            foreach (var dir in Directory.GetDirectories(PowerSupplyRoot))
            {
                string type = Path.Combine(dir, "type"), online = Path.Combine(dir, "online");
                if (File.Exists(type) && File.ReadAllText(type).Trim() == "Mains" && File.Exists(online))
                {
                    hasMains = true;
                    if (File.ReadAllText(online).Trim() == "1")
                    {
                        return true;
                    }
                }
            }
            return !hasMains;
        }
    }
}
#endif
