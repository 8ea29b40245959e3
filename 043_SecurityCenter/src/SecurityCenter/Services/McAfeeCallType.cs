/*
 * Lists five call kinds, valued 0 through 4 in declaration order.
 */
namespace SecurityCenter.Services
{
    public enum McAfeeCallType
    {
        GetMcAfeeProtectionStatusPhase1 = 0,
        GetMcAfeeProtectionStatusPhase2,
        OpenWssInContext,
        LaunchMcAfeeBuy,
        UnregisterMcAfeeService
    }
}
