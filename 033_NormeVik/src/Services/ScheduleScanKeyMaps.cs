using NormeVik.Core.Constants;
using NormeVik.Core.Enums;
using System.Collections.Generic;

namespace NormeVik.Services
{
    /// <summary>
    /// The hypothesis key that turns the schedule scan feature on, per client segment. A client
    /// id that names no segment is read as Any, the consumer app's; SegmentType's other names reach the same keys.
    /// </summary>
    public static class ScheduleScanKeyMaps
    {
        public static Dictionary<SegmentType, string> GetScheduleScanKeyMaps()
        {
            return new Dictionary<SegmentType, string>
            {
                { SegmentType.Any, HypothesisConstants.ConsumerScheduleScanKey },
                { SegmentType.GAMING, HypothesisConstants.ConsumerScheduleScanKey },
                { SegmentType.Commercial, HypothesisConstants.CommercialScheduleScanKey },
                { SegmentType.Baiying, HypothesisConstants.BaiYingScheduleScanKey }
            };
        }
    }
}
