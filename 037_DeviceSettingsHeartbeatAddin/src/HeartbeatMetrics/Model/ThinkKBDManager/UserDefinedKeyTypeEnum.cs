
namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public enum UserDefinedKeyTypeEnum
    {
        USER_DEFINED_KEY,
        USER_DEFINED_KEY_CTRL,
        USER_DEFINED_KEY_SHIFT,
        USER_DEFINED_KEY_ALT
    }
}
