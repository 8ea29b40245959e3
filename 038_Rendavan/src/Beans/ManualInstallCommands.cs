/*
 * Holds the settings for one manual install step as plain properties with no logic: the command,
 * its manual install type, an integer return code, a user-context flag and an optional extract
 * command.
 */
using System;
using Telrevex.XmlPackageProcessor;
namespace Rendavan.Beans
{
    public class ManualInstallCommands
    {
        private string manualInstallCommand;
        /// <summary>
        /// Holds the ManualInstallType enum's default value until Type is set.
        /// </summary>
        private Telrevex.XmlPackageProcessor.ManualInstallType type;
        /// <summary>
        /// RC reads -1 until it is set, unlike InstallCommands, where the return codes are strings
        /// that start empty.
        /// </summary>
        private int rc = -1;
        private bool userContext;
        private string extractCommand = null;
        public ManualInstallCommands()
        {
        }


        public string ManualInstallCommand
        {
            get
            {
                return manualInstallCommand;
            }
            set
            {
                manualInstallCommand = value;
            }
        }

        public Telrevex.XmlPackageProcessor.ManualInstallType Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        public int RC
        {
            get
            {
                return rc;
            }
            set
            {
                rc = value;
            }
        }

        public bool UserContext
        {
            get
            {
                return userContext;
            }
            set
            {
                userContext = value;
            }
        }

        public string ExtractCommand
        {
            get
            {
                return extractCommand;
            }
            set
            {
                extractCommand = value;
            }
        }
    }
}
