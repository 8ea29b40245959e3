using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Messaging;
using MultimediaAddin.ContractHandlers.Support;

namespace MultimediaAddin.ContractHandlers.Battery
{
    /// <summary>
    /// A daily schedule that pops a toast for a battery that holds less than 80% of its design capacity.
    /// </summary>
    public class BatteryToast
    {
        public const string ScheduleName = "MultimediaAddin_BatteryToast";
        public const string MessageId = "BatteryHealthToast";

        private static readonly BatteryToast _instance = new BatteryToast();

        public static BatteryToast Instance()
        {
            return _instance;
        }

        /// <summary>
        /// A request for the command named like the schedule pops the toast at once.
        /// </summary>
        public void LocalTestForDebug(Request req)
        {
            if (req?.Command == ScheduleName)
            {
                PopToast();
            }
        }

        public void UpdateSchedule()
        {
            var trigger = new ScheduleTrigger { Type = ScheduleTypes.Daily, TriggerTime = DateTime.Today.AddHours(10) };
            EventHelper.RegisterEvent(new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = ScheduleName, Triggers = new[] { trigger } } } });
        }

        public void Restore()
        {
            EventHelper.UnRegisterScheduleEvent(ScheduleName);
        }

        public bool PopToast()
        {
            var batteries = SupportBatteryThinkInfo.GetResponse().Result.BatteryList;
            if (!batteries.Any(b => b.DesignCapacity > 0 && b.FullChargeCapacity * 100 / b.DesignCapacity < 80))
            {
                return false;
            }
            LogUtil.Logger.Info("BatteryToast: pop " + MessageId);
            return MessagingHelper.QueueMessage(MessageId, new Dictionary<string, string>(), InstallationChecker.VantageFamilyName);
        }
    }
}
