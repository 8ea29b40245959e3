using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using GarneVel;
using Newtonsoft.Json.Linq;
using System;

namespace WidgetShared.Utilities
{
    /// <summary>
    /// The device's market segment (e.g. "Consumer", "SMB", "Commercial", "Gaming"), the service's
    /// device filter answer for DeviceTags.System.Segment, asked once per process; empty when there
    /// is no answer.
    /// </summary>
    public class SegmentAgent
    {
        private const string ServiceClientId = "8EEFA2E8-D033-4A08-A484-139C0B09371D";
        private const string SegmentTag = "DeviceTags.System.Segment";

        private static readonly SegmentAgent Instance = new SegmentAgent();

        private readonly Lazy<string> _segment = new Lazy<string>(QuerySegment);

        private SegmentAgent()
        {
        }

        public static SegmentAgent GetInstance()
        {
            return Instance;
        }

        public string Segment => _segment.Value;

        private static string QuerySegment()
        {
            try
            {
                var request = new Request
                {
                    Contract = "Utilities.DeviceFilter",
                    Command = "calc",
                    Payload = new JObject { ["var"] = SegmentTag }.ToString(Newtonsoft.Json.Formatting.None)
                };
                var response = Response.FromJson(new RpcClient(ServiceClientId).MakeRequest(request.ToJson()));
                if(response == null || response.ErrorCode != 0 || string.IsNullOrEmpty(response.Payload))
                {
                    LogUtil.Logger.Info("Segment has no result, error: " + response?.ErrorCode);
                    return string.Empty;
                }

                var segment = JObject.Parse(response.Payload)["result"]?.ToString() ?? string.Empty;
                LogUtil.Logger.Info("Segment: " + segment);
                return segment;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Query segment failed: " + e.Message);
            }

            return string.Empty;
        }
    }
}
