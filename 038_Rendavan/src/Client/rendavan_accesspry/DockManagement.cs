/*
 * Builds the list of machine types for supported docks now attached over USB. Each read of
 * DockMTList rescans the USB hub devices and matches them against the local supported-dock list.
 * If the scan fails, the error is logged and the previous list is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json.Linq;
using Rendavan.Util;

namespace Client.rendavan_accesspry
{
    internal class DockManagement
    {
        private static List<string> _dockMTList = new List<string>();
        public static List<string> DockMTList
        {
            get
            {
                try
                {
                    _dockMTList = DockManagement.GetDockMTByUSBDeviceInfo(Rendavan.Util.USBDevInfo.GetUSBHubDevices());
                }
                catch(Exception exception) 
                { 
                    LogUtil.Logger.Error("Error retrieving dock machine types: " + exception.Message);
                }
                return _dockMTList;
            }
        }

        private static List<string> GetDockMTByUSBDeviceInfo(List<USBDeviceInfo> currentConnectedDocks)
        {
            List<string> deviceList = new List<string>();
            List<Object> localDockList = USBDevInfo.GetLocalListSupportedDocks();
            foreach (USBDeviceInfo dock in currentConnectedDocks)
            {
                foreach (dynamic singleDock in localDockList)
                {
                    // A dock_identifier may hold several IDs separated by '/'. A device matches
                    // when its DeviceID contains any one of them as a substring.
                    string[] dockIds = Convert.ToString(singleDock.dock_identifier).Split('/');
                    if (dockIds.Any(dockId => dock.DeviceID.Contains(dockId)))
                    {
                        deviceList.Add(singleDock.machine_type.ToString());
                    }
                }
            }
            // Several hub devices can match the same dock entry, so duplicate machine types are
            // removed.
            return deviceList.Distinct().ToList();
        }
    }
}
