using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs;
using Evritra.VantageService.Utilities.RegistryUtil;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// The System Update group policies of the commercial app, read from its policy key; each is
    /// null (or its default) when the policy is not set.
    /// </summary>
    public class ADPolicyAgentWrapper : IADPolicyAgentWrapper
    {
        public const string PolicyKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Policies\Evritra\Commercial Vantage";

        private readonly IRegistryQuery _registry;

        public ADPolicyAgentWrapper(IRegistryQuery registry)
        {
            _registry = registry;
        }

        public bool? DeferUpdateEnabled => ReadBool("DeferUpdateEnabled");

        public uint? DeferLimit => uint.TryParse(Read("DeferLimit"), out uint v) ? v : (uint?)null;

        public uint? DeferTime => uint.TryParse(Read("DeferTime"), out uint v) ? v : (uint?)null;

        public int IsAutoUpdateScheduleDayOfWeek => int.TryParse(Read("AutoUpdateScheduleDayOfWeek"), out int v) ? v : -1;

        public bool? IsAutoUpdateEnabled => ReadBool("AutoUpdateEnabled");

        public DateTime AutoUpdateTriggerTime =>
            DateTime.TryParse(Read("AutoUpdateTriggerTime"), CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t) ? t : DateTime.MinValue;

        public bool MonthlyUpdateEnabled => ReadBool("MonthlyUpdateEnabled") == true;

        public MonthsOfYear? AutoUpdateScheduleMonthsOfYear => ReadFlags<MonthsOfYear>("AutoUpdateScheduleMonthsOfYear");

        public IEnumerable<int> AutoUpdateScheduleDaysOfMonths =>
            (Read("AutoUpdateScheduleDaysOfMonth") ?? string.Empty).Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(d => int.TryParse(d, out int v) ? v : 0).Where(d => d > 0 && d <= 31);

        public WeeksOfMonth? AutoUpdateScheduleWeeksOfMonth => ReadFlags<WeeksOfMonth>("AutoUpdateScheduleWeeksOfMonth");

        public DaysOfWeek? AutoUpdateScheduleDaysOfWeek => ReadFlags<DaysOfWeek>("AutoUpdateScheduleDaysOfWeek");

        public bool? IsTurnOffDockAutoUpdate => ReadBool("TurnOffDockAutoUpdate");

        public string CompanyName => Read("CompanyName");

        public bool DownloadBeforeConfirm => ReadBool("DownloadBeforeConfirm") == true;

        /// <summary>
        /// True when a policy sets the automatic update on or off.
        /// </summary>
        public bool IsAutoUpdateControlByGP => IsAutoUpdateEnabled.HasValue;

        private string Read(string name)
        {
            try
            {
                string value = _registry.QueryValue(PolicyKey, name);
                return string.IsNullOrEmpty(value) ? null : value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private bool? ReadBool(string name)
        {
            string value = Read(name);
            if (value == null)
            {
                return null;
            }
            return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        private T? ReadFlags<T>(string name) where T : struct
        {
            string value = Read(name);
            if (value != null && int.TryParse(value, out int flags) && flags != 0)
            {
                return (T)Enum.ToObject(typeof(T), flags);
            }
            return null;
        }
    }
}
