
namespace Evritra.Modern.Contracts.SystemManagement.BatteryManagement
{
    public enum BatteryTemporaryModeType
    {
        None,
        Permanent,
        PlugIn,
        DynamicLifeSpan
    }
}
