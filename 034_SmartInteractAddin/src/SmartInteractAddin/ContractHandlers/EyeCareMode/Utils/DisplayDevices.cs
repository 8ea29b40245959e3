/*
 * Collects the display devices that Windows reports as attached to the desktop. It asks
 * EnumDisplayDevices for one index after another, starting at zero, and stops when the call
 * returns false or throws. The result is an empty list if nothing qualifies.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SmartInteractAddin.ContractHandlers.EyeCareMode.Utils
{
    public class DisplayDevices
    {
        public List<WinApi.DISPLAY_DEVICE> GetDisplayDevices()
        {
            List<WinApi.DISPLAY_DEVICE> resultDevices = new List<WinApi.DISPLAY_DEVICE>();

            // Get the display devices
            bool noMoreResults = false;
            int deviceIndex = 0;
            while (!noMoreResults)
            {
                try
                {
                // Initialize memory for the DISPLAY_DEVICE structure and set the first member (the size of the structure)
                    WinApi.DISPLAY_DEVICE device = new WinApi.DISPLAY_DEVICE();
                    // EnumDisplayDevices reads cb to learn the structure size, so it must be set
                    // on each fresh structure before the call.
                    device.cb = Marshal.SizeOf(typeof(WinApi.DISPLAY_DEVICE));

                    noMoreResults = !WinApi.User_32.EnumDisplayDevices(null, deviceIndex, ref device, 0); 

                    // Devices without the AttachedToDesktop bit are skipped, but enumeration still
                    // moves on to the next index.
                    if ((device.StateFlags & WinApi.DisplayDeviceStateFlags.AttachedToDesktop) == WinApi.DisplayDeviceStateFlags.AttachedToDesktop)
                    {
                        resultDevices.Add(device);
                    }
                }
                catch (Exception)
                {
                    noMoreResults = true;
                }
                deviceIndex++;
            }
            return resultDevices;
        }
    }
}
