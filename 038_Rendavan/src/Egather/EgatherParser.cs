using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Rendavan.Egather
{
    /// <summary>
    /// Reads the XML file that the system-information gatherer (IA) writes:
    /// <![CDATA[
    /// <SystemInfo>
    ///   <MTM/> <OS/> <BIOSVersion/> <SystemVendor/> <CPU/> <CPUArchitecture/> <CPUAddressWidth/> <EmbeddedControllerVersion/>
    ///   <PnPIDs><PnPID/>...</PnPIDs>
    ///   <Drivers><Driver ServiceName="" ServiceVersion="" ServiceDate="" DriverPath=""/>...</Drivers>
    ///   <Devices><Device PnPID="" DriverVersion="" DriverDate="" InfName=""/>...</Devices>
    ///   <Disks><Disk Model="" Firmware=""/>...</Disks>
    ///   <InstalledSoftware><ProductCode/>...</InstalledSoftware>
    /// </SystemInfo>
    /// ]]>
    /// A section the run did not gather is missing; its values are then empty.
    /// </summary>
    public class EgatherParser
    {
        /// <summary>
        /// A driver or service of the system.
        /// </summary>
        public class DriverInformation
        {
            public string ServiceName { get; set; } = string.Empty;
            public string ServiceVersion { get; set; } = string.Empty;
            /// <summary>Date as MM/dd/yyyy, a time may follow.</summary>
            public string ServiceDate { get; set; } = string.Empty;
            public string DriverPath { get; set; } = string.Empty;
        }

        /// <summary>
        /// A device of the device manager and the driver it runs with.
        /// </summary>
        public class DeviceInformation
        {
            public string PnPID { get; set; } = string.Empty;
            public string DriverVersion { get; set; } = string.Empty;
            /// <summary>Date as yyyy-MM-dd.</summary>
            public string DriverDate { get; set; } = string.Empty;
            public string InfName { get; set; } = string.Empty;
        }

        public EgatherParser(string xmlFile)
        {
            XmlDocument doc = new XmlDocument { XmlResolver = null };
            // Read through a stream: a path given to XmlDocument is taken as a URI.
            using (System.IO.FileStream stream = System.IO.File.OpenRead(xmlFile))
            {
                doc.Load(stream);
            }
            XmlElement root = doc.DocumentElement;
            MTM = Text(root, "MTM");
            OS = Text(root, "OS");
            BIOSVersion = Text(root, "BIOSVersion");
            SystemVendor = Text(root, "SystemVendor");
            CPU = Text(root, "CPU");
            CPUArchitecture = Text(root, "CPUArchitecture");
            CPUAddressWidth = Text(root, "CPUAddressWidth");
            EmbededControllerVersion = Text(root, "EmbeddedControllerVersion");
            PnPIDs = Texts(root, "PnPIDs/PnPID");
            AddRemoveProgramsProductCodes = Texts(root, "InstalledSoftware/ProductCode");

            List<DriverInformation> drivers = new List<DriverInformation>();
            foreach (XmlElement e in root.SelectNodes("Drivers/Driver"))
            {
                drivers.Add(new DriverInformation
                {
                    ServiceName = e.GetAttribute("ServiceName"),
                    ServiceVersion = e.GetAttribute("ServiceVersion"),
                    ServiceDate = e.GetAttribute("ServiceDate"),
                    DriverPath = e.GetAttribute("DriverPath")
                });
            }
            DriverInfo = drivers.ToArray();

            DeviceInformationList = new List<DeviceInformation>();
            foreach (XmlElement e in root.SelectNodes("Devices/Device"))
            {
                DeviceInformationList.Add(new DeviceInformation
                {
                    PnPID = e.GetAttribute("PnPID"),
                    DriverVersion = e.GetAttribute("DriverVersion"),
                    DriverDate = e.GetAttribute("DriverDate"),
                    InfName = e.GetAttribute("InfName")
                });
            }

            DiskModelFirmware = new Hashtable();
            foreach (XmlElement e in root.SelectNodes("Disks/Disk"))
            {
                string model = e.GetAttribute("Model");
                if (!DiskModelFirmware.ContainsKey(model))
                {
                    DiskModelFirmware.Add(model, e.GetAttribute("Firmware"));
                }
            }
        }

        public string MTM { get; private set; }
        public string OS { get; private set; }
        public string BIOSVersion { get; private set; }
        public string SystemVendor { get; private set; }
        public string CPU { get; private set; }
        public string CPUArchitecture { get; private set; }
        public string CPUAddressWidth { get; private set; }
        public string EmbededControllerVersion { get; private set; }
        public string[] PnPIDs { get; private set; }
        public string[] AddRemoveProgramsProductCodes { get; private set; }
        public DriverInformation[] DriverInfo { get; private set; }
        public List<DeviceInformation> DeviceInformationList { get; private set; }

        /// <summary>
        /// Disk model to firmware version.
        /// </summary>
        public Hashtable DiskModelFirmware { get; private set; }

        private static string Text(XmlElement root, string name)
        {
            XmlNode node = root.SelectSingleNode(name);
            return node == null ? string.Empty : node.InnerText.Trim();
        }

        private static string[] Texts(XmlElement root, string path)
        {
            List<string> values = new List<string>();
            foreach (XmlNode node in root.SelectNodes(path))
            {
                values.Add(node.InnerText.Trim());
            }
            return values.ToArray();
        }
    }
}
