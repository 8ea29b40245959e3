using System;

namespace GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML
{
    /// <summary>
    /// The schedule switch of one package group (drivers and other, BIOS and firmware) in
    /// UpdateSchedule.xml: whether the user turned it on and whether it applies.
    /// </summary>
    [Serializable]
    public class PackageTypeSwitch
    {
        public bool IsSwitchOn { get; set; }
        public bool IsSwitchActive { get; set; }
    }
}
