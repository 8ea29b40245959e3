/*
 * Maps the module ids of five modules (CPU, fan, motherboard, storage and video card) to their
 * hardware names from ModuleInformation.
 */
using NormeVik.Core.Modules.Util;

using System.Collections.Generic;

public static class HardwareModuleConstants
{
    /// <summary>
    /// If two ModuleInformation module ids were equal, the initializer would throw when this type
    /// is first used.
    /// </summary>
    public static readonly Dictionary<string, string> ModuleIdToHardwareNameMap =
        new Dictionary<string, string>
        {
            { ModuleInformation.CpuModuleId, ModuleInformation.CpuId },
            { ModuleInformation.FanModuleId, ModuleInformation.FanId },
            { ModuleInformation.MotherboardModuleId, ModuleInformation.MotherboardId },
            { ModuleInformation.StorageModuleId, ModuleInformation.StorageId },
            { ModuleInformation.VideoCardModuleId, ModuleInformation.VideoCardId },
        };
}
