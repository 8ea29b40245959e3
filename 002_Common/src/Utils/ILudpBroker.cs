using System.Collections.Generic;
using Common.Model.Sql;

namespace Common.Utils
{
    /// <summary>
    /// An interface of ludp broker
    /// </summary>
    public interface ILudpBroker
    {
        /// <summary>
        /// Notify UDS to get current events for network status
        /// </summary>
        bool SendAsGroup(List<MetricDataRecord> metricRecords);

        /// <summary>
        /// Notify UDS to get current event
        /// </summary>
        bool SendFullPackagedEvent(MetricDataRecord metricRecord);
    }
}
