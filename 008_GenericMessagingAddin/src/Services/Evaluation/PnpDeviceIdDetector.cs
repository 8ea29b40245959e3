using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.StringUtil;
using static Vanara.PInvoke.SetupAPI;

namespace GenericMessagingAddin.Services.Evaluation
{
    public static class PnpDeviceIdDetector
    {
        /// <summary>
        /// Check if a path pair <class name > | <hardwareIds> exists in PnP devices or not, including phantoms (not present) 
        /// devices.
        /// This path pair is on the right panel of device info tab in Device Manager,
        /// when selecting the device info page with "Device instanceId" property.
        /// </summary>
        /// <param name="name">= "class name"</param>
        /// <param name="path">= "Device instance path| HardwareIds"</param>
        /// <param name="patterns">wildcards or plain texts to match hardwareIds</param>
        /// <returns></returns>
        public static bool IsHardwareIdsMatch(string name, string path, string[] patterns)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(path))
            {
                return false;
            }
            // The path must split into exactly two parts around '|'. Only the first part, the
            // class name, is used for the lookup, and the patterns are matched against hardware
            // IDs.
            var paths = path.Split('|').Select(p => p.Trim()).ToArray();
            if (paths.Length != 2)
            {
                return false;
            }
            var classGuids = GetClassGuidFromName(paths[0]);
            // Any one class GUID with a matching device is enough. An empty GUID array returns
            // false.
            foreach (var classGuid in classGuids)
            {
                if (CheckHIdsMatchForClassGuid(classGuid, patterns))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Check if the hardwareId matches the pattern.
        /// </summary>
        /// <param name="hardwareId">the hardware id</param>
        /// <param name="pattern">plain text or with wildcards</param>
        private static bool IsMatch(string hardwareId, string pattern)
        {
            if (pattern.Contains("*"))
            {
                // If a wildcard character is contained in the pattern, 
                // escape other special characters and replace "*" by ".*" to construct a Regex.
                pattern = System.Text.RegularExpressions.Regex.Escape(pattern).Replace(@"\*", ".*");
                return System.Text.RegularExpressions.Regex.IsMatch(hardwareId, pattern,
                    System.Text.RegularExpressions.RegexOptions.CultureInvariant | System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            }
            else
            {
                // Without '*', the pattern matches when it is a substring of the ID, compared
                // without regard to case.
                return hardwareId.Contains(pattern, StringComparison.InvariantCultureIgnoreCase);
            }
        }


        /// <summary>
        /// Check If the hardware IDs of devices of the specified class GUID matches target.
        /// </summary>
        /// <param name="guid">the specified class guid</param>
        /// <returns></returns>
        private static bool CheckHIdsMatchForClassGuid(Guid guid, string[] patterns)
        {
            try
            {
                // No DIGCF_PRESENT flag, so devices that are not present (phantoms) are enumerated too.
                var deviceInfoSet = SetupDiGetClassDevs(guid, null, IntPtr.Zero, 0);
                // The dispose action runs even when the loop returns early, so the device info
                // list is released on every path.
                using (new DisposeAction(() =>
                    {
                        deviceInfoSet.Close();
                    }))
                {
                    if (deviceInfoSet != IntPtr.Zero)
                    {
                        SP_DEVINFO_DATA deviceInfoData = new SP_DEVINFO_DATA();
                        // cbSize must be set to the struct size before enumerating, or
                        // SetupDiEnumDeviceInfo rejects the call.
                        deviceInfoData.cbSize = (uint)Marshal.SizeOf(deviceInfoData);
                        uint enumIndex = 0;
                        // Enumeration stops when SetupDiEnumDeviceInfo returns false. This happens
                        // at the end of the list as well as on an error.
                        while (SetupDiEnumDeviceInfo(deviceInfoSet, enumIndex, ref deviceInfoData))
                        {
                            if (CheckHIdsMatchForDevice(patterns, deviceInfoSet, deviceInfoData))
                            {
                                return true;
                            }
                            enumIndex++;
                        }
                    }
                    // This is reached after the enumeration ends without a match, so the logged
                    // code can just be the end-of-list status.
                    int lastWin32Error = Marshal.GetLastWin32Error();
                    LogUtil.Logger.Warn($"Failed to get device property. Error code: {lastWin32Error}");
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Warn(exception.Message);
            }
            return false;
        }

        /// <summary>
        /// Check If the hardware IDs of target device matches pattern.
        /// </summary>
        /// <param name="patterns"></param>
        /// <param name="deviceInfoSet"></param>
        /// <param name="deviceInfoData"></param>
        /// <returns></returns>
        private static bool CheckHIdsMatchForDevice(string[] patterns, SafeHDEVINFO deviceInfoSet, SP_DEVINFO_DATA deviceInfoData)
        {
            DEVPROPTYPE devPropType;
            uint propertySize;
            // The first call passes a null buffer only to learn the required size. A size of 0
            // means the device has no hardware IDs and it does not match.
            SetupDiGetDeviceProperty(deviceInfoSet,
                deviceInfoData,
                DEVPKEY_Device_HardwareIds,
                out devPropType,
                IntPtr.Zero,
                0,
                out propertySize);
            if (propertySize > 0)
            {
                var propertyBuffer = Marshal.AllocHGlobal((int)propertySize);
                using (new DisposeAction(() =>
                {
                    Marshal.FreeHGlobal(propertyBuffer);
                }))
                {
                    if (SetupDiGetDeviceProperty(deviceInfoSet,
                       deviceInfoData,
                       DEVPKEY_Device_HardwareIds,
                       out devPropType,
                       propertyBuffer,
                       propertySize,
                       out var requiredSize))
                    {
                        // The buffer is parsed only when the property is a string list. Any other
                        // type does not match.
                        if (devPropType == (DEVPROPTYPE.DEVPROP_TYPE_STRING | DEVPROPTYPE.DEVPROP_TYPEMOD_LIST))
                        {
                            var hardwareIds = ConvertBufferToStringList(propertyBuffer);
                            if (hardwareIds.Any(hardwareId => patterns.Any(p => IsMatch(hardwareId, p))))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Determined how many class guids can be found for this "class name" devices.
        /// Commonly, the amount is 1;
        /// Additionally, the class name could be driver description as well. In this case, the amount can be possibly more than 1.
        /// </summary>
        /// <param name="className">class name or driver's description</param>
        /// <returns></returns>
        private static Guid[] GetClassGuidFromName(string className)
        {
            try
            {
                // The first call asks only for the GUID count. A count of 0 returns an empty
                // array. A class name can map to several GUIDs.
                SetupDiClassGuidsFromName(className, null, 0, out var status);
                if (status > 0)
                {
                    Guid[] guids = new Guid[status];
                    if (SetupDiClassGuidsFromName(className, guids, (uint)guids.Length, out _))
                    {
                        return guids;
                    }
                    else
                    {
                        int lastWin32Error = Marshal.GetLastWin32Error();
                        LogUtil.Logger.Warn($"Fail to call SetupDiClassGuidsFromName, errorCode: {lastWin32Error}");
                        return Array.Empty<Guid>();
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
            }
            return Array.Empty<Guid>();
        }

        /// <summary>
        /// Converts a pointer to a multi-string list that has multiple NULs between two strings to a string list.
        /// There aren't any memory leaking looming.
        /// </summary>
        /// <param name="buffer">the pointer to a multi-string list</param>
        private static List<string> ConvertBufferToStringList(System.IntPtr buffer)
        {
            var stringList = new List<string>();
            int offset = 0;
            while (true)
            {
                string stringInBuffer = Marshal.PtrToStringUni(buffer + offset);
                // An empty string marks the double NUL that ends the multi-string list.
                if (string.IsNullOrEmpty(stringInBuffer))
                {
                    break;
                }
                stringList.Add(stringInBuffer);
                // The offset is in bytes. Each UTF-16 character takes 2 bytes, plus the
                // terminating NUL. Example: "PCI\A" takes (5+1)*2 = 12 bytes.
                offset += (stringInBuffer.Length + 1) * 2;
            }
            return stringList;
        }
    }
}
