/*
 * Holds the settings for one install step of a package as plain get/set properties, with no logic
 * or checks beyond the field defaults. The install type and return-code type use enums from
 * Telrevex.XmlPackageProcessor, and a reader sees exactly what the last setter stored.
 */
using System;
using Telrevex.XmlPackageProcessor;

namespace Rendavan.Beans
{
    public class InstallCommands
    {
        /// <summary>
        /// Holds the enum's default value until ReturnType is set, since the constructor assigns
        /// nothing.
        /// </summary>
        private Telrevex.XmlPackageProcessor.ReturnCodeType returntype;
        /// <summary>
        /// Unless Type is set, an instance reports the CMD install type.
        /// </summary>
        private Telrevex.XmlPackageProcessor.InstallType type = Telrevex.XmlPackageProcessor.InstallType.CMD;
        /// <summary>
        /// Null until ExtractCommand is set, unlike the return-code strings below, which start
        /// empty.
        /// </summary>
        private string extractCommand = null;
        private string localPath;
        private string installCommand;
        private bool userContext;
        /// <summary>
        /// The three return-code strings start as empty strings, so reading RC, RCfailure or
        /// RCcancel before they are set gives an empty string rather than null.
        /// </summary>
        private string rc = "";
        private string rcfailure = "";
        private string rccancel = "";
        /// <summary>
        /// InfFile, Manufacturer and DeviceDescriptors stay null until set.
        /// </summary>
        private string infFile;
        private string mfg;
        private string[] deviceDesc;

        public InstallCommands()
        {
        }

        public string LocalPath
        {
            get
            {
                return localPath;
            }
            set
            {
                localPath = value;
            }
        }

        public Telrevex.XmlPackageProcessor.ReturnCodeType ReturnType
        {
            get
            {
                return returntype;
            }
            set
            {
                returntype = value;
            }
        }

        /// <summary>
        /// The getter returns the stored array itself, so changes a caller makes to its elements
        /// are seen by this instance too.
        /// </summary>
        public string[] DeviceDescriptors
        {
            get
            {
                return deviceDesc;
            }
            set
            {
                deviceDesc = value;
            }
        }

        public string Manufacturer
        {
            get
            {
                return mfg;
            }
            set
            {
                mfg = value;
            }
        }

        public string InfFile
        {
            get
            {
                return infFile;
            }
            set
            {
                infFile = value;
            }
        }

        public string InstallCommand
        {
            get
            {
                return installCommand;
            }
            set
            {
                installCommand = value;
            }
        }

        public string RC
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

        public string RCfailure
        {
            get
            {
                return rcfailure;
            }
            set
            {
                rcfailure = value;
            }
        }

        public string RCcancel
        {
            get
            {
                return rccancel;
            }
            set
            {
                rccancel = value;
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

        public Telrevex.XmlPackageProcessor.InstallType Type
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
