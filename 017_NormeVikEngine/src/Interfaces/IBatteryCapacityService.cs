/*
 * Declares one method that maps a Group to a string dictionary keyed by
 * ComplementaryInformationEntryKeys.
 */
using System.Collections.Generic;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Enums;

namespace NormeVik.Engine.Interfaces
{
    public interface IBatteryCapacityService
    {
        Dictionary<ComplementaryInformationEntryKeys, string> GetBatteryHealth(Group item);
    }
}
