
namespace HeartbeatMetrics.Model.ThinkKBDManager
{
    public enum UserDefinedKeyOptionEnum
    {
        NONE,
        OPEN_APPLICATION_OR_FILE,
        OPEN_WEB,
        KEY_SEQUENCE,
        TEXT
    }
}
