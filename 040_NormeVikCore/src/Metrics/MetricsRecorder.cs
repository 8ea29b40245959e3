using System;
using NormeVik.Core.Factories;

namespace NormeVik.Core.Metrics
{
    /// <summary>
    /// Builds the metric events and hands them to the telemetry logger. A failure to send is only
    /// logged, so a metric never stops the work that reports it.
    /// </summary>
    public class MetricsRecorder : IMetricsRecorder
    {
        public const string GenericActionEventName = "GenericAction";
        public const string TaskActionEventName = "TaskAction";

        private readonly ITelemetryLoggerWrapper _telemetryLogger;

        public MetricsRecorder() : this(new TelemetryLoggerWrapper()) { }

        public MetricsRecorder(ITelemetryLoggerWrapper telemetryLogger)
        {
            _telemetryLogger = telemetryLogger;
        }

        public GenericActionEvent SendGenericActionMetricsData(string taskName, string type, string data = null)
        {
            var actionEvent = new GenericActionEvent { TaskName = taskName, Type = type, Data = data };
            Send(GenericActionEventName, actionEvent);
            return actionEvent;
        }

        public TaskActionEvent SendTaskActionMetricsData(string taskName, string taskResult, string taskCount, string taskParm, string taskDuration)
        {
            var actionEvent = new TaskActionEvent
            {
                TaskName = taskName,
                TaskResult = taskResult,
                TaskCount = taskCount,
                TaskParm = taskParm,
                TaskDuration = taskDuration
            };
            Send(TaskActionEventName, actionEvent);
            return actionEvent;
        }

        private void Send(string eventName, object eventData)
        {
            try
            {
                _telemetryLogger.LogEvent(eventName, eventData);
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<MetricsRecorder>($"Sending {eventName} failed", ex);
            }
        }
    }
}
