using NormeVik.Core.Wrapper.Interfaces;

namespace NormeVik.Core.Models.FocusAssist
{
    /// <summary>
    /// WNF state names that the shell publishes for Focus Assist (quiet hours).
    /// </summary>
    public static class FocusAssistWnfStateNames
    {
        /// <summary>
        /// The active quiet-hours profile (0x0D83063EA3BF1C75); its data is a 32-bit profile number:
        /// 0 off, 1 priority only, 2 alarms only.
        /// </summary>
        public static WnfStateName QuietHoursActiveProfileChanged => new WnfStateName(0xA3BF1C75, 0x0D83063E);
    }
}
