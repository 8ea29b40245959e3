using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Messaging;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace MultimediaAddin.ContractHandlers.Support
{
    /// <summary>
    /// The weekly health report schedule (values HR* under ScheduleDef.regHealthReportKey) and the
    /// support information that the companion app caches under ScheduleDef.regSupportKey.
    /// </summary>
    public class SupportSchedule
    {
        public const string ScheduleName = ScheduleDef.HealthReportScheduleName;
        public const string MessageId = "HealthReport";

        private static readonly SupportSchedule _instance = new SupportSchedule();

        public static SupportSchedule Instance()
        {
            return _instance;
        }

        public void LocalTestForDebug(Request req)
        {
            if (req?.Command == ScheduleName)
            {
                RunHealthReportSchedule();
            }
        }

        /// <summary>
        /// Payload: the day of the week the report runs on, e.g. "Monday".
        /// </summary>
        public void SetHealthReportResponse(string payload)
        {
            DaysOfWeek day = (DaysOfWeek)Enum.Parse(typeof(DaysOfWeek), payload.Trim('"'), true);
            var trigger = ScheduleTrigger.CreateWeeklyTrigger(DateTime.Today.AddHours(10).ToString("s"), null, day, null, null);
            EventHelper.RegisterEvent(new ScheduleSubArgs { Schedules = new[] { new ScheduleSubscription { TaskName = ScheduleName, Triggers = new[] { trigger } } } });
            CommonRequest.WriteRegDword(ScheduleDef.regHealthReportKey, ScheduleDef.regHRInit, 1);
            CommonRequest.WriteRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRValue, day.ToString());
            CommonRequest.WriteRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRNextTime, EventHelper.GetNextRunTime(ScheduleName).ToString("s"));
        }

        public string GetHealthReportResponse()
        {
            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { ScheduleDef.regHRInit, CommonRequest.ReadRegBool(ScheduleDef.regHealthReportKey, ScheduleDef.regHRInit) },
                { ScheduleDef.regHRValue, CommonRequest.ReadRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRValue) },
                { ScheduleDef.regHRNextTime, CommonRequest.ReadRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRNextTime) },
                { ScheduleDef.regHRRunTime, CommonRequest.ReadRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRRunTime) },
            });
        }

        public string DeleteHealthReportResponse()
        {
            EventHelper.UnRegisterScheduleEvent(ScheduleName);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ScheduleDef.regHealthReportKey, true))
            {
                foreach (string name in new[] { ScheduleDef.regHRInit, ScheduleDef.regHRValue, ScheduleDef.regHRNextTime, ScheduleDef.regHRRunTime, ScheduleDef.regHRRunTimestamp })
                {
                    key?.DeleteValue(name, false);
                }
            }
            return GetHealthReportResponse();
        }

        public void RunHealthReportSchedule()
        {
            LogUtil.Logger.Info("RunHealthReportSchedule");
            CommonRequest.WriteRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRRunTime, DateTime.Now.ToString("s"));
            CommonRequest.WriteRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRRunTimestamp, DateTimeOffset.Now.ToUnixTimeSeconds().ToString());
            CommonRequest.WriteRegString(ScheduleDef.regHealthReportKey, ScheduleDef.regHRNextTime, EventHelper.GetNextRunTime(ScheduleName).ToString("s"));
            MessagingHelper.QueueMessage(MessageId, new Dictionary<string, string>(), InstallationChecker.VantageFamilyName);
        }

        public void Restore()
        {
            DeleteHealthReportResponse();
            Registry.CurrentUser.DeleteSubKeyTree(ScheduleDef.regSupportKey, false);
        }

        public string GetWarrantyInfoScheduleInfo() => CommonRequest.ReadRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoWarranty);

        public string GetBatteryWarrantyScheduleInfo() => CommonRequest.ReadRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoBatteryWarranty);

        public string GetSmartAllOrdersScheduleInfo() => CommonRequest.ReadRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoSmartOrders);

        public string GetHardwareScanInfoScheduleInfo() => CommonRequest.ReadRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoHardwareScan);

        public string GetSUUpdateScheduleInfo() => CommonRequest.ReadRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoSUUpdate);

        public string GetSecurityInformationScheduleInfo() => CommonRequest.ReadRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoSecurity);

        public string GetWiFiSecurityScheduleInfo() => CommonRequest.ReadRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoWiFiSecurity);

        /// <summary>
        /// Reads the batteries now and keeps the answer under regInfoBatteryInformation.
        /// </summary>
        public string GetBatteryInfo()
        {
            string info = JsonConvert.SerializeObject(SupportBatteryThinkInfo.GetResponse().Result);
            CommonRequest.WriteRegString(ScheduleDef.regSupportKey, ScheduleDef.regInfoBatteryInformation, info);
            return info;
        }
    }
}
