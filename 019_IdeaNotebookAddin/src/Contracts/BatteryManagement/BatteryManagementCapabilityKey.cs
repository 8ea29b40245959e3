namespace Evritra.Modern.Contracts.BatteryManagement
{
    public enum BatteryManagementCapabilityKey
    {
        IsEmDriverInstalled,
        IsConservationModeInBlacklist,
        SupportConservationMode,
        ConservationOverCharge,
        BiosSupportRapidCharge,
        SupportRapidCharge,
        ItsRegistryExists,
        ItsServiceStatus,
        DriverSupportIts,
        SupportIts,
        IsDispatcher
    }
}
