/*
 * Declares scheduled scan operations. Create, get and delete each take a string payload and return
 * a string, with flags for keeping or removing stored schedule info. It also declares an uninstall
 * handler and a trigger by ScheduleType.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using NormeVik.Core.Enums;

namespace NormeVik.Engine.Interfaces
{
    public interface IScheduleScanService
    {
        void CorrectPreviousMonthlySchedules();

        string CreateScheduleScan(string payload, bool storeScheduleInfo = true);

        string GetScheduleScanInfo(string payload);

        string DeleteScheduleScan(string payload, bool deleteScheduleInfo = true);

        bool DeleteScheduleScanOnShellUninstall(AppxDeploymentEventArgs eventArgs);

        void TriggerScheduleScan(ScheduleType scheduleType);
    }
}
