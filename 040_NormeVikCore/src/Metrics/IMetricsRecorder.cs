/*
 * Declares two metrics senders that each return an event object; every task field, including count
 * and duration, is passed as a string.
 */
namespace NormeVik.Core.Metrics
{
    public interface IMetricsRecorder
    {
        GenericActionEvent SendGenericActionMetricsData(string taskName, string type, string data = null);
        TaskActionEvent SendTaskActionMetricsData(string taskName, string taskResult, string taskCount, string taskParm, string taskDuration);
    }
}
