using System.Collections.Generic;
using GarneVel.SystemUpdateAddin.ScheduleUpdate.ScheduleUpdateXML;

namespace Evritra.Modern.Contracts.SystemOptimization.SystemUpdate
{
    /// <summary>
    /// Keeps in a schedule answer only the filter items of the asked kind: the severity item
    /// ("PackageType") or the package group switches.
    /// </summary>
    public static class ScheduleItemListExtensions
    {
        public static void ConfigScheduleUpdateFilter(this List<ScheduleItem> items, ScheduleUpdateFilterType filterType, string scheduleXmlPath)
        {
            if (items == null)
            {
                return;
            }
            if (filterType == ScheduleUpdateFilterType.PackageType)
            {
                items.RemoveAll(i => i.name == "PackageType");
            }
            else
            {
                items.RemoveAll(i => i.name == "DriversAndOtherAutoUpdates" || i.name == "BIOSAndFirmwareAutoUpdates");
            }
        }
    }
}
