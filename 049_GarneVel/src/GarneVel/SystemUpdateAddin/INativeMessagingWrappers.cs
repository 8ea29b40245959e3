/*
 * Interfaces that wrap file-system calls and read group-policy update settings, letting callers
 * substitute test doubles for both.
 */
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using System;
using System.Collections.Generic;
using System.IO;
using TaskScheduler;

namespace GarneVel.SystemUpdateAddin
{
    public interface IFileWrapper
    {
        bool Exists(string filePath);

        void Delete(string updateScheduleXmlPath);

        void Copy(string path, string destFileName, bool overwrite);

        FileStream Open(string path, FileMode mode, FileAccess access, FileShare share);
    }

    /// <summary>
    /// Policy values for deferral and the auto-update schedule; the nullable members let a value be
    /// absent rather than forcing a default.
    /// </summary>
    public interface IADPolicyAgentWrapper
    {
        bool? DeferUpdateEnabled { get; }

        uint? DeferLimit { get; }

        uint? DeferTime { get; }

        int IsAutoUpdateScheduleDayOfWeek { get; }

        bool? IsAutoUpdateEnabled { get; }

        DateTime AutoUpdateTriggerTime { get; }

        bool MonthlyUpdateEnabled { get; }

        MonthsOfYear? AutoUpdateScheduleMonthsOfYear { get; }

        IEnumerable<int> AutoUpdateScheduleDaysOfMonths { get; }

        WeeksOfMonth? AutoUpdateScheduleWeeksOfMonth { get; }

        DaysOfWeek? AutoUpdateScheduleDaysOfWeek { get; }

        bool? IsTurnOffDockAutoUpdate { get; }

        string CompanyName { get; }

        bool DownloadBeforeConfirm { get; }
    }
}
