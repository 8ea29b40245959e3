/*
 * Translates a module's text name into its string identifier. It builds a table that pairs each
 * ModuleConstants.Names member with the Identifiers member of the same name. Lookups are exact and
 * case-sensitive, and an unknown name yields an empty string instead of an exception.
 */
using Evritra.LdeApi.Core.Constants;
using System.Collections.Generic;

namespace Evritra.LdeApi.Core.Mappers
{
    public static class ModuleMapper
    {
        public static string MapNameToIdentifier(string moduleName)
        {
            // The table is built anew on every call and discarded afterwards. Keys must stay
            // distinct, because a repeated name makes the collection initializer throw
            // ArgumentException on every call.
            var moduleIdentifiers = new Dictionary<string, string>()
            {
                { ModuleConstants.Names.AUDIO_CONTROLLER, ModuleConstants.Identifiers.AUDIO_CONTROLLER },
                { ModuleConstants.Names.AUDIO, ModuleConstants.Identifiers.AUDIO },
                { ModuleConstants.Names.BATTERY, ModuleConstants.Identifiers.BATTERY },
                { ModuleConstants.Names.BLUETOOTH, ModuleConstants.Identifiers.BLUETOOTH },
                { ModuleConstants.Names.CAMERA, ModuleConstants.Identifiers.CAMERA },
                { ModuleConstants.Names.CPU, ModuleConstants.Identifiers.CPU },
                { ModuleConstants.Names.DISPLAY_INTERFACE, ModuleConstants.Identifiers.DISPLAY_INTERFACE },
                { ModuleConstants.Names.DISPLAY, ModuleConstants.Identifiers.DISPLAY },
                { ModuleConstants.Names.FAN, ModuleConstants.Identifiers.FAN },
                { ModuleConstants.Names.FINGERPRINT, ModuleConstants.Identifiers.FINGERPRINT },
                { ModuleConstants.Names.KEYBOARD, ModuleConstants.Identifiers.KEYBOARD },
                { ModuleConstants.Names.MEMORY, ModuleConstants.Identifiers.MEMORY },
                { ModuleConstants.Names.MOTHERBOARD, ModuleConstants.Identifiers.MOTHERBOARD },
                { ModuleConstants.Names.MOUSE_DEVICES, ModuleConstants.Identifiers.MOUSE_DEVICES },
                { ModuleConstants.Names.OPTICAL_DRIVE, ModuleConstants.Identifiers.OPTICAL_DRIVE },
                { ModuleConstants.Names.PCI_EXPRESS, ModuleConstants.Identifiers.PCI_EXPRESS },
                { ModuleConstants.Names.RAID, ModuleConstants.Identifiers.RAID },
                { ModuleConstants.Names.RBS, ModuleConstants.Identifiers.RBS },
                { ModuleConstants.Names.SENSORS, ModuleConstants.Identifiers.SENSORS },
                { ModuleConstants.Names.SIM_CARD, ModuleConstants.Identifiers.SIM_CARD },
                { ModuleConstants.Names.STORAGE, ModuleConstants.Identifiers.STORAGE },
                { ModuleConstants.Names.TOUCHPAD_DEVICES, ModuleConstants.Identifiers.TOUCHPAD_DEVICES },
                { ModuleConstants.Names.TOUCHSCREEN, ModuleConstants.Identifiers.TOUCHSCREEN },
                { ModuleConstants.Names.VIDEO_CARD, ModuleConstants.Identifiers.VIDEO_CARD },
                { ModuleConstants.Names.WIRED_ETHERNET, ModuleConstants.Identifiers.WIRED_ETHERNET },
                { ModuleConstants.Names.WIRELESS, ModuleConstants.Identifiers.WIRELESS }
            };

            // A null moduleName throws ArgumentNullException from ContainsKey. A name that differs
            // only in case, such as "Battery", is not found and yields string.Empty, which callers
            // must tell apart from a real identifier.
            if (!moduleIdentifiers.ContainsKey(moduleName))
            {
                return string.Empty;
            }

            // For example, "battery" returns "12" and "rbs" returns "50".
            return moduleIdentifiers[moduleName];
        }
    }
}
