using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Management;
using Evritra.VantageService.Utilities.LogUtil;

namespace VPPComponent
{
    public class VppFunctions
    {
        /// <summary>
        /// Get a list of the provided WMI Win32 Table Managed Query values
        /// </summary>
        /// <param name="win32Table">the name of the WMI Win32 Table</param>
        /// <param name="properties">Array of property names for the WMI Win32 Table specified in the win32Table parm</param>
        /// <returns>A List containing the properties, if they exist and are not empty strings.  If not, it returns a null</returns>
        public List<string> GetWin32Property(Enum win32Table, string[] properties)
        {            
            // Returned as-is when the table has no query, so callers get an empty list rather than
            // null.
            List<string> attribList = new List<string>();           
            try
            {
                string win32queryString = GetQueryString(win32Table);
                if (String.IsNullOrEmpty(win32queryString))
                {
                    return attribList;
                }                
                using (var win32Searcher = new ManagementObjectSearcher(win32queryString))
                {                    
                    using (var win32Collection = win32Searcher.Get())
                    {                        
                        foreach (var win32 in win32Collection)
                        {                            
                            foreach (string property in properties)
                            {                                
                                // Values from every matching instance and every requested property
                                // go into one flat list, so with several instances the position of
                                // a value does not identify its property.
                                string propertyString = win32.GetPropertyValue(property)?.ToString();
                                // Null and empty values are skipped, so the list can be shorter
                                // than the properties array.
                                if (!String.IsNullOrEmpty(propertyString))
                                {                                    
                                    attribList.Add(propertyString);
                                }
                            }
                        }
                    }
                }                
            }
            catch (Exception e)
            {
                Logger.Error("VppFunctions.GetWin32Property failed: " + e.Message);
                // Null means the query failed, unlike an empty list, which means nothing matched.
                return null;
            }            
            return attribList;
        }

        /// <summary>
        /// Gets the BIOS information and set the plebios attribute values
        /// </summary>
        public Bios GetBios()
        {            
            Bios bios = new Bios();            
            try
            {
                using (var statusObjectSearcherBios = new ManagementObjectSearcher("select * from win32_BIOS"))
                {
                    using (var statusCollectionBios = statusObjectSearcherBios.Get())
                    {
                        // When several BIOS instances are returned, the last one's values remain.
                        foreach (var statusObjectBios in statusCollectionBios)
                        {
                            bios.version = statusObjectBios.GetPropertyValue("smbiosbiosversion")?.ToString();
                            bios.name = statusObjectBios.GetPropertyValue("name")?.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {                
                Logger.Error("GetBios failed: " + e.Message);
                // Any WMI failure yields null, not a partly filled Bios.
                return null;
            }            
            return bios;
        }

        /// <summary>
        /// Gets the Operating System from the Registry and sets the class attributes.
        /// </summary>
        public VPPComponent.OperatingSystem GetOperatingSystem()
        {
            VPPComponent.OperatingSystem operatingSystem = new VPPComponent.OperatingSystem();
            
            // There are several ways to get the Operating System name and version
            // Reliability is the main consideration
            // And can't seem to get the proper OperatingSystemSKU values from WMI Query
            try
            {                
                // Registry.GetValue returns null when the key or value is missing; the cast to
                // string then gives null without throwing.
                operatingSystem.name = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows NT\CurrentVersion", "ProductName", null);
                operatingSystem.version = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\Microsoft\Windows NT\CurrentVersion", "BuildLab", null);
                // Either field can be null here even though the call succeeded.
                return operatingSystem;
            }
            catch (Exception e)
            {
                Logger.Error("VppFunctions.GetOperatingSystem failed: " + e.Message); ;
                return null;
            }
        }

        /// <summary>
        /// Gets all the attached drivers and add it to a list of drivers
        /// </summary>
        public List<Drivers> GetAllDrivers()
        {            
            List<Drivers> driverList = new List<Drivers>();            
            try
            {
                using (var driversSearcher = new ManagementObjectSearcher("select * from win32_PnPSignedDriver"))
                {
                    using (var driversCollection = driversSearcher.Get())
                    {
                        foreach (var driversObject in driversCollection)
                        {
                            string driverString = driversObject.GetPropertyValue("devicename")?.ToString();
                            // Drivers without a device name are left out of the list entirely.
                            if (driverString != null)
                            {
                                Drivers newDriver = new Drivers();
                                newDriver.name = driverString;
                                newDriver.friendlyName = driversObject.GetPropertyValue("FriendlyName")?.ToString();
                                // The WMI date text is cut to its date part by ConvertToDate, so
                                // the time of day is dropped.
                                newDriver.date = ConvertToDate(driversObject.GetPropertyValue("DriverDate")?.ToString());
                                newDriver.version = driversObject.GetPropertyValue("DriverVersion")?.ToString();
                                newDriver.hardwareId = driversObject.GetPropertyValue("HardWareID")?.ToString();
                                newDriver.deviceId = driversObject.GetPropertyValue("DeviceID")?.ToString();
                                driverList.Add(newDriver);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("VppFunctions.GetAllDrivers failed: " + e.Message);
                return null;
            }            
            return driverList;
        }

        /// <summary>
        /// Takes the first eight characters as yyyyMMdd, so "20230415000000.******+000" becomes
        /// "2023-04-15". The digits are not validated.
        /// </summary>
        public string ConvertToDate(string date)
        {
            // Null or shorter input falls back to a fixed placeholder date, so the result is never
            // null.
            if(date?.Length > 7)
            {
                string year = date.Substring(0, 4);
                string month = date.Substring(4, 2);
                string day = date.Substring(6, 2);
                return year + "-" + month + "-" + day;
            }
            return "1900-01-01";
        }

        public enum Win32Table
        {
            BIOS,
            PnPSignedDriver,
            ComputerSystem,
            Product

        }

        /// <summary>
        /// A utility method that will build the WMI Query
        /// </summary>
        /// <param name="win32Table">the WMI Tablename</param>
        /// <returns>The WMI Table name or null if not a table name</returns>
        private string GetQueryString(Enum win32Table)
        {
            // Any Enum type is accepted; values outside Win32Table give null, which
            // GetWin32Property treats as an empty result.
            switch (win32Table)
            {
                case Win32Table.BIOS:
                    return "select * from win32_BIOS";

                case Win32Table.ComputerSystem:
                    return "select * from win32_ComputerSystem";

                case Win32Table.PnPSignedDriver:
                    return "select * from win32_PnPSignedDriver";

                // The product's family name (SystemFamily) is kept on Win32_ComputerSystem.
                case Win32Table.Product:
                    return "select SystemFamily from win32_ComputerSystem";
            }
            return null;
        }
    }
}
