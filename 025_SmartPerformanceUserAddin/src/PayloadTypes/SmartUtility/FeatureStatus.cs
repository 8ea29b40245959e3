/*
 * Feature lifecycle stages: Init, Running, Cancelling, Cancelled, Completed; Init is zero.
 */
namespace SmartPerformanceUserAddin.PayloadTypes.SmartUtility
{
    public enum FeatureStatus
    {
        Init,
        Running,
        Cancelling,
        Cancelled,
        Completed
    }
}
