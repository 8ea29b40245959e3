
namespace HeartbeatMetrics.Model.IdeaKBDManager
{
    public static class UserDefinedKeyConstants
    {
        public const string UDKApplicationFileName = "ApplicationFileName";
        public const string UDKWebURL = "WebURL";
        public const string UDKKeySequence = "KeySequence";
        public const string UDKText = "Text";
    }
}
