/*
 * Registry agent for the EvritraSweepstakes subkey of UsageReminder, with the same two extra reads
 * as EvritraIDRegistryAgent: a container for the machine-wide OOBEPlugInVersionRoot key and the
 * deserialized MachineInformation file. Nothing here catches exceptions, so file or parse errors
 * go to the caller.
 */
using Evritra.Modern.Utilities.Services.Wrappers.Settings;
using Evritra.Modern.CoreTypes.Contracts.SystemInformation;
using System.IO;
using Evritra.Modern.Utilities.Services;

namespace UsageReminder
{
    public class EvritraSweepstakesRegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder, 
                Constants.EvritraSweepstakes
            };
        }

        protected override string[] GetLegacyPathSections()
        {
            return new[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
                Constants.EvritraSweepstakes
            };
        }

        /// <summary>
        /// Ignores GetPathSections and opens the fixed OOBEPlugInVersionRoot path through
        /// _iContainerSystem from the base class.
        /// </summary>
        public IContainer GetOOBEPlugInRegistry()
        {
            return _iContainerSystem.LoadContainer(Constants.OOBEPlugInVersionRoot);
        }

        /// <summary>
        /// A missing file gives null rather than an exception, so callers must check for null.
        /// </summary>
        internal MachineInformation GetMachineInformation()
        {
            MachineInformation machineInfo = null;
            if (File.Exists(Constants.MachineInformation))
            {
                machineInfo = Serializer.Deserialize<MachineInformation>(File.ReadAllText(Constants.MachineInformation));
            }

            return machineInfo;
        }
    }
}
