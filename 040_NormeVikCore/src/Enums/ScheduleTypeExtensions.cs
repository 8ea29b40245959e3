/*
 * Converts ScheduleType members to and from task scheduler names, which reflection reads from the
 * TaskScheduleNameAttribute on each enum field.
 */
namespace NormeVik.Core.Enums
{
    using System;
    using System.Linq;
    using System.Reflection;
    using NormeVik.Core.Utils;

    public static class ScheduleTypeExtensions
    {
        public static string ToTaskSchedulerName(this ScheduleType taskScheduleType)
        {
            // A value that is not a named member, such as (ScheduleType)99, has no field and maps
            // to an empty string.
            FieldInfo field = taskScheduleType.GetType().GetField(taskScheduleType.ToString());
            if (field == null)
                return string.Empty;
            // A named member without the attribute makes the [0] index throw.
            var attr = (TaskScheduleNameAttribute)field.GetCustomAttributes(typeof(TaskScheduleNameAttribute), false)[0];
            return attr.TaskScheduleName;
        }

        public static ScheduleType ToScheduleType(this string taskName)
        {
            var fields = typeof(ScheduleType).GetFields(BindingFlags.Static | BindingFlags.Public);

            try
            {
                // The match is case-sensitive. No match, several matches or a null taskName all
                // throw, and the catch rethrows each as ArgumentException with the cause as its
                // inner exception.
                var field = fields.Single(fieldInfo => taskName.Equals(fieldInfo.GetCustomAttribute<TaskScheduleNameAttribute>(false)?.TaskScheduleName));
                return (ScheduleType) Enum.Parse(typeof(ScheduleType), field.GetValue(null).ToString());
            }
            catch (Exception ex)
            {
                throw new ArgumentException($"'{taskName}' does not represent any valid ScheduleType!", ex);
            }
        }
    }
}
