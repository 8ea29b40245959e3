/*
 * Mutable holder that pairs an event name and a payload with a user SID, filled through one of
 * three constructors.
 */
namespace MultimediaAddin.MetricsHelper
{
    public sealed class UserEventObject
    {
        /// <summary>
        /// Unset strings start empty rather than null, and only EData may be null here.
        /// </summary>
        public UserEventObject()
        {
            EventName = "";
            EData = null;
            UserSid = "";
        }

        public UserEventObject(string eventName, object eData)
        {
            EventName = eventName;
            EData = eData;
            UserSid = "";
        }

        public UserEventObject(string eventName, object eData, string userSid)
        {
            EventName = eventName;
            EData = eData;
            UserSid = userSid;
        }

        public string EventName { get; set; }
        public object EData { get; set; }
        public string UserSid { get; set; }
    }
}
