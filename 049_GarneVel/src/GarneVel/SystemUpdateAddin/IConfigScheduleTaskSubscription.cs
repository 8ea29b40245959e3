/*
 * Scheduled-task setup seam: a verb-style Run taking string arguments, plus enabling or creating
 * the auto-update task.
 */
namespace GarneVel.SystemUpdateAddin
{
    public interface IConfigScheduleTaskSubscription
    {
        void Run(string[] args);
        void EnableAutoUpdateTaskSchedule(bool isEnabled = true);
        int CreateAutoUpdateTaskSchedule(Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs.ScheduleTrigger scheduleTrigger, bool isEnabled);
    }
}
