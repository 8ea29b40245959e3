/*
 * Declares one method that builds a ScheduleSubArgs event from a CreateScheduleScanRequest and its
 * raw payload string.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Enums;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;

namespace NormeVik.Engine.Interfaces
{
    public interface IScheduleScanSubArgs
    {
        ScheduleSubArgs GenerateScheduleEvent(CreateScheduleScanRequest createScheduleScanRequest, string payload);
    }
}
