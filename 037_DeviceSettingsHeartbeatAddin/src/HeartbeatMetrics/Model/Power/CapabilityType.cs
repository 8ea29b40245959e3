using System;

namespace HeartbeatMetrics.Model.Power
{
    [Flags]
    public enum CapabilityType
    {
        None = 0,
        ITS3 = 1,
        ITS4 = 2,
        ITS5 = 4,
        DispatcherV2 = 8,
        DispatcherV3 = 16,
        DispatcherV4 = 32
    }
}
