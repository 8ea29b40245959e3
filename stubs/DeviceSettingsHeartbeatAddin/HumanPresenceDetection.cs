using System;

// Stand-in for the human-presence sensor client (SmartSenseHsaRpcClient.HumanPresenceDetection), which talks
// to a Windows sensor service and its driver; neither exists here. It answers as a machine without the
// sensor: no capability, no settings, and no answer to internal requests (null).
namespace SmartSenseHsaRpcClient
{
    public partial class HumanPresenceDetection : IDisposable
    {
        public HPDCapability Capability { get; private set; } = HPDCapability.None;

        public HPDSettings GetAllSetting()
        {
            return new HPDSettings { Capacity = false, SensorType = SensorType.NotSupport };
        }

        /// <summary>Takes the JSON of an internal request; null when no sensor service answers.</summary>
        public string HandleRequest(string request)
        {
            return null;
        }

        public void Dispose()
        {
        }
    }
}
