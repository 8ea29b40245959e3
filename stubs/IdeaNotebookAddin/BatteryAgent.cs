// Stand-in for IdeaPowerAgent.BatteryAgent, the vendor battery library that talks to the
// EnergyDrv driver. It answers as a machine without that driver: no capabilities, no charge
// modes, nothing set. Compiled into IdeaNotebookAddin (which holds the contract types it
// returns), so it builds only there (IDEA_NOTEBOOK_ADDIN).
#if IDEA_NOTEBOOK_ADDIN
using System.IO;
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

        public BatteryInformationResponse GetBatteryInformation()
        {
            return new BatteryInformationResponse { BatteryInformationList = new BatteryInformation[0] };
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
            const string supplies = "/sys/class/power_supply";
            if (!Directory.Exists(supplies))
            {
                return true;
            }
            bool hasMains = false;
            foreach (var dir in Directory.GetDirectories(supplies))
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
