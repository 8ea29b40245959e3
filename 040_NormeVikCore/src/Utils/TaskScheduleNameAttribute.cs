using System;

namespace NormeVik.Core.Utils
{
    /// <summary>
    /// Names the scheduled task that stands for an enum member (see ScheduleTypeExtensions).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class TaskScheduleNameAttribute : Attribute
    {
        public TaskScheduleNameAttribute(string taskScheduleName)
        {
            TaskScheduleName = taskScheduleName;
        }

        public string TaskScheduleName { get; }
    }
}
