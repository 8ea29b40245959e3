/*
 * Runs the in-process system information gatherer with one of several argument sets and wraps the
 * resulting XML report in an EgatherParser. Each public Execute method pairs a fixed argument
 * string with the full path of the XML file it expects. The argument string names an output base
 * name under egatherPath, and the expected file is that base name with ".XML" appended.
 * ExecuteEgather makes sure the folder exists, runs the gatherer and checks that file. Complete
 * and after-install runs both use the sysreco base name, so a later run of either replaces the
 * other's report.
 */
using System;
using System.Linq;
using System.Resources;
using Rendavan.Egather.Exceptions;
using Rendavan.Environment;
using System.IO;
using Evritra.VantageService.Utilities;
using Rendavan.Beans;
using Rendavan.Sdk.Event;
using Evritra.TELREVEX.IA.IA;

namespace Rendavan.Egather
{
    public class EgatherExecutor
    {
        private const string EGATHERFILE = "ia.exe";

        private static string rendavanDirectory = EnvironmentManager.InstallDirectory;

        private static string installDirectory = EnvironmentManager.InstallDirectory;

        /// <summary>
        /// The argument fields below are built from this value by static initializers that run in
        /// declaration order, so it must stay declared above them.
        /// </summary>
        public static string egatherPath = EnvironmentManager.GetAppDataFolder() + "session\\egather\\";

        private const string EGATHERFILECOMPLETE = "sysreco";

        private const string EGATHERFILEMIN = "sysrecomin";

        private const string EGATHERFILEFIRMWARE = "firmware";

        private const string EGATHERFILEALLHARDWAREID = "allhardwareid";

        private const string EGATHERFILEONEHARDWAREID = "onehardwareid";

        /// <summary>
        /// Differs from the after-install set only by the extra DEVICE_MANAGER_SETTINGS section.
        /// </summary>
        private static string egatherCompleteArgs = string.Concat("-filename", egatherPath, EGATHERFILECOMPLETE," -silent -local -section SYSTEM_SUMMARY",
                                                                  " Installed_Software Firmware_Information DEVICE_DRIVERS_AND_SERVICES DEVICE_MANAGER_SETTINGS",
                                                                      " -p device_manager enable_hardwareid");

        private static string egatherMinimalArgs = string.Concat("-filename", egatherPath, EGATHERFILEMIN, " -probes SYSTEM_SUMMARY -local");

        private static string egatherAfterInstallArgs = string.Concat("-filename", egatherPath, EGATHERFILECOMPLETE, " -silent -local -section SYSTEM_SUMMARY",
                                                                    " Installed_Software Firmware_Information DEVICE_DRIVERS_AND_SERVICES",
                                                                        " -p device_manager enable_hardwareid");

        private static string egatherFirmwareArgs = string.Concat("-filename", egatherPath, EGATHERFILEFIRMWARE," -silent -local -section Firmware_Information");

        /// <summary>
        /// Builds the device-manager hardware id query for a given output base name; the single-id
        /// request appends the id after these arguments.
        /// </summary>
        private static string egatherHardwareIdArgs(string filename)
        {
            return "-filename" + egatherPath + filename + " -silent -local -section DEVICE_MANAGER_SETTINGS -hardwareid";
        }

        public static string EgatherAllHardwareIdFilePath = egatherPath + EGATHERFILEALLHARDWAREID + ".XML";

        private char char_space = ' ';

        /// <summary>
        /// Success is judged only by fileOutput existing once the gatherer returns; if it is
        /// absent, EgatherRuntimeException is thrown instead of a parser.
        /// </summary>
        private EgatherParser ExecuteEgather(string fileOutput, string args)
        {
            if (!System.IO.Directory.Exists(egatherPath))
            {
                System.IO.Directory.CreateDirectory(egatherPath);
            }
            // Splitting on single spaces makes each space-separated piece of the argument string
            // one token handed to the gatherer.
            IAMain.GatherMachineInfo(args.Split(char_space));
            if (!System.IO.File.Exists(fileOutput))
            {
                throw new EgatherRuntimeException("Failed to execute TVIA program");
            }
            return new EgatherParser(fileOutput);
        }

        public EgatherParser ExecuteEgatherComplete()
        {
            return this.ExecuteEgather(egatherPath + "sysreco.XML", egatherCompleteArgs);
        }

        public EgatherParser ExecuteEgatherMinimal()
        {
            return this.ExecuteEgather(egatherPath + "sysrecomin.XML", egatherMinimalArgs);
        }

        public EgatherParser ExecuteEgatherAfterInstall()
        {
            return this.ExecuteEgather(egatherPath + "sysreco.XML", egatherAfterInstallArgs);
        }

        public EgatherParser ExecuteEgatherAllHardwareId()
        {
            return this.ExecuteEgather(egatherPath + "allhardwareid.XML", egatherHardwareIdArgs(EGATHERFILEALLHARDWAREID));
        }

        public EgatherParser ExecuteEgatherOneHardwareId(string hardwareId)
        {
            // The hardware id becomes the final token, so id X yields "... -hardwareid X"; an id
            // containing spaces is split into several tokens by ExecuteEgather.
            return this.ExecuteEgather(egatherPath + "onehardwareid.XML", string.Format("{0} {1}", egatherHardwareIdArgs(EGATHERFILEONEHARDWAREID), hardwareId));
        }

        public EgatherParser ExecuteEgatherFirmware()
        {

            return this.ExecuteEgather(egatherPath + "firmware.XML", egatherFirmwareArgs);
        }
    }
}
