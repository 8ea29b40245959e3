/*
 * Places warranty notification settings under the add-in root, seeds them once from the older
 * companion plugin location, and reads the saved machine information file.
 */
using Evritra.Modern.CoreTypes.Contracts.SystemInformation;
using Evritra.Modern.Utilities.Services;
using Evritra.VantageService.Utilities.LogUtil;
using System.IO;
namespace UsageReminder
{
    public class WarrantyRegistryAgent : RegistryAgentBase
    {
        protected override string[] GetPathSections()
        {
            return new string[]
            {
                Constants.AddinRegistryRoot,
                Constants.TalviRio,
                Constants.UsageReminder,
                Constants.WarrantyNotification
            };
        }

        protected override string[] GetLegacyPathSections()
        {
            return new string[]
            {
                Constants.RegistryRoot,
                Constants.EvritraCompanionAppPlugin,
                Constants.UsageReminder,
                Constants.WarrantyNotification
            };
        }

        /// <summary>
        /// Returns null when no file exists at Constants.MachineInformation; read and deserialize
        /// errors are not caught and reach the caller.
        /// </summary>
        internal MachineInformation GetMachineInformation()
        {
            MachineInformation machineInformation = null;
            if (File.Exists(Constants.MachineInformation))
            {
                machineInformation = Serializer.Deserialize<MachineInformation>(File.ReadAllText(Constants.MachineInformation));
            }

            return machineInformation;
        }
    }
}
