namespace DraneVo.Features.Metrics.Helper
{
    /// <summary>
    /// Payload of a Vantage.Telemetry LogEvent request, in the fields the telemetry add-in reads.
    /// </summary>
    public class MetricContent<TAppKey, TAppName, TAppVersion, TUserLid, TEventName, TEData, TEventDate>
    {
        public MetricContent(TAppKey appKey, TAppName appName, TAppVersion appVersion, TUserLid userLid, TEventName eventName, TEData eData, TEventDate eventDate)
        {
            AppKey = appKey;
            AppName = appName;
            AppVersion = appVersion;
            UserLid = userLid;
            EventName = eventName;
            EData = eData;
            EventDate = eventDate;
        }

        public TAppKey AppKey { get; }
        public TAppName AppName { get; }
        public TAppVersion AppVersion { get; }
        public TUserLid UserLid { get; }
        public TEventName EventName { get; }
        public TEData EData { get; }
        public TEventDate EventDate { get; }
    }
}
