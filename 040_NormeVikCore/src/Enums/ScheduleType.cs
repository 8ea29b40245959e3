/*
 * Kinds of schedule. Each carries a TaskScheduleName attribute that holds the name of its
 * scheduled task.
 */
namespace NormeVik.Core.Enums
{
    public enum ScheduleType
    {
        [Utils.TaskScheduleName(@"GarneVel.HardwareScan.SScan")]
        Basic,
        [Utils.TaskScheduleName(@"GarneVel.HardwareScan.SScanNoToast")]
        Updates,
        [Utils.TaskScheduleName(@"GarneVel.HardwareScan.SScanNoToastPostpone")]
        TempPostpone
    }
}
