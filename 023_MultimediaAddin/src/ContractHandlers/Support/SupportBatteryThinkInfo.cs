/*
 * Builds a battery report by merging two sources into one shared response object. GetResponse
 * finds devices that match a device interface class GUID. GetResponseFromWinRT turns each device
 * into a list entry that holds only the Windows capacity figures. If the power RPC client starts,
 * GetResponseFromThink then overwrites those entries with fuller readings. The merge pairs list
 * position i - 1 with RPC battery number i, so the order of the WinRT list decides which reading
 * lands in which entry.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Evritra.Modern.Contracts.BatteryInformation;
using Microsoft.Win32;
using Windows.Devices.Enumeration;
using Windows.Devices.Power;

namespace MultimediaAddin.ContractHandlers.Support
{
    internal class SupportBatteryThinkInfo
    {
        /// <summary>
        /// The WinRT pass runs first because the list it builds sets how many batteries the RPC
        /// pass asks for. With no devices found, the list is empty and the RPC pass changes nothing
        /// but the driver flag.
        /// </summary>
        public static async Task<BatteryInformationWinRTResponse> GetResponse()
        {
            DeviceInformationCollection batteryDevices = null;
            BatteryInformationWinRTResponse response = null;
            batteryDevices = await DeviceInformation.FindAllAsync("System.Devices.InterfaceClassGuid:=\"{72631e54-78a4-11d0-bcf7-00aa00b7b32a}\"");
            response = await GetResponseFromWinRT(batteryDevices);
            ThinkPowerRpcClient thinkClient = new ThinkPowerRpcClient();
            // When InitializeClient returns false, the WinRT-only entries are returned unchanged,
            // still marked WinrtReportNull and with IsPowerDriverMissing true.
            if (thinkClient.InitializeClient())
            {
                response.IsPowerDriverMissing = false;
                response = GetResponseFromThink(thinkClient, response);
            }

            return response;
        }

        /// <summary>
        /// Updates the given response in place and returns the same object. RPC battery numbers
        /// start at 1, so entry i - 1 receives the data of battery i. The loop bound is the list
        /// count, so batteries beyond those WinRT reported are never read.
        /// </summary>
        public static BatteryInformationWinRTResponse GetResponseFromThink(ThinkPowerRpcClient thinkClient, BatteryInformationWinRTResponse response)
        {
            for (int i = 1; i <= response.BatteryList.Count(); i++)
            {
                // A failed status refresh skips this battery and leaves its WinRT entry untouched.
                if (!thinkClient.UpdateSmartBatteryStatus(i))
                {
                    continue;
                }

                int health = thinkClient.GetHealthStatus(i);

                // Only health values below 3 lead to the fields being filled. Any other value
                // leaves the entry with its WinRT defaults, including BatteryHealth 0 and
                // WinrtReportNull true.
                if (health < 3)
                {
                    int batteryVoltage = thinkClient.GetVoltage(i);
                    int batteryCurrent = thinkClient.GetCurrent(i);

                    response.BatteryList[i - 1].ChargeStatus = thinkClient.GetChargeStatus(i);
                    response.BatteryList[i - 1].RemainingCapacity = thinkClient.GetRemainingCapacity(i);
                    response.BatteryList[i - 1].FullChargeCapacity = thinkClient.GetFullChargeCapacity(i);
                    response.BatteryList[i - 1].Voltage = batteryVoltage;
                    // The voltage is multiplied by the current magnitude before dividing by 1000,
                    // so a current of 1500 and a voltage of 12000 give 12000 * 1500 / 1000 = 18000.
                    response.BatteryList[i - 1].Wattage = (batteryCurrent == 0 || batteryVoltage == 0) ? 0 : batteryVoltage * Math.Abs(batteryCurrent) / 1000;
                    response.BatteryList[i - 1].Temperature = thinkClient.GetTemperature(i);
                    response.BatteryList[i - 1].CycleCount = thinkClient.GetCycleCount(i);
                    response.BatteryList[i - 1].ManufactureName = thinkClient.GetManufactureName(i);
                    response.BatteryList[i - 1].ManufactureDate = thinkClient.GetManufactureDate(i);
                    response.BatteryList[i - 1].FirstUsedDate = thinkClient.GetFirstUseDate(i);
                    response.BatteryList[i - 1].BarCodingNumber = thinkClient.GetBarCodeNumber(i);
                    response.BatteryList[i - 1].DeviceChemistry = thinkClient.GetDeviceChemistry(i);
                    response.BatteryList[i - 1].DesignCapacity = thinkClient.GetDesignCapacity(i);
                    response.BatteryList[i - 1].DesignVoltage = thinkClient.GetDesignVoltage(i);
                    response.BatteryList[i - 1].FirmwareVersion = thinkClient.GetFirmwareVersion(i);

                    //IsExpressCharging
                    response.BatteryList[i - 1].IsExpressCharging = false;

                    response.BatteryList[i - 1].BatteryHealth = health;
                    response.BatteryList[i - 1].AcAdapterType = thinkClient.GetAcSourceType(i);
                    response.BatteryList[i - 1].AcWattage = thinkClient.GetAcAdapterWattage(i);
                    // acStatus starts at the same default the WinRT pass uses. GetBatteryCondition
                    // receives it by ref and may replace it, and whatever it holds afterwards
                    // becomes AcAdapterStatus.
                    string acStatus = "Supported";
                    response.BatteryList[i - 1].BatteryCondition = thinkClient.GetBatteryCondition(i, ref acStatus);
                    response.BatteryList[i - 1].AcAdapterStatus = acStatus;

                    //FruPart
                    response.BatteryList[i - 1].FruPart = thinkClient.GetDeviceName(i);

                    response.BatteryList[i - 1].ChargeCompletionTime = thinkClient.GetChargeCompletionTime(i);
                    response.BatteryList[i - 1].IsDlsPiCapable = thinkClient.GetDlsPiCapability(i);
                    response.BatteryList[i - 1].IsTemporaryChargeMode = thinkClient.GetTemporaryChargeMode(i);
                    response.BatteryList[i - 1].RemainingTime = thinkClient.GetRemainingTime(i);
                    response.BatteryList[i - 1].RemainingPercent = thinkClient.GetRemainingPercentage(i);

                    /* Calculated Fields
                    */
                    // Life Percentage = current full capacity / design capacity
                    if (response.BatteryList[i - 1].DesignCapacity > 0)
                    {
                        // This is skipped when DesignCapacity is zero or less, which avoids
                        // dividing by zero and keeps LifePercent at the 0 set by the WinRT pass.
                        response.BatteryList[i - 1].LifePercent = response.BatteryList[i - 1].FullChargeCapacity / response.BatteryList[i - 1].DesignCapacity;
                    }

                    // Marks the entry as filled from the RPC source; skipped entries keep true.
                    response.BatteryList[i - 1].WinrtReportNull = false;
                }
            }

            return response;
        }


        /// <summary>
        /// The response starts with IsPowerDriverMissing true, and GetResponse clears it later.
        /// Each device is opened on its own. A device that yields no Battery object or no report is
        /// left out, so the list can be shorter than the device collection.
        /// </summary>
        public static async Task<BatteryInformationWinRTResponse> GetResponseFromWinRT(DeviceInformationCollection batteryDevices)
        {
            BatteryInformationWinRTResponse response = new BatteryInformationWinRTResponse();
            response.IsPowerDriverMissing = true;
            foreach (DeviceInformation deviceInfo in batteryDevices)
            {
                // An exception from opening a device or reading its report is written to the
                // console with the device name, and the loop moves on to the next device.
                try
                {
                    Windows.Devices.Power.Battery battery = await Windows.Devices.Power.Battery.FromIdAsync(deviceInfo.Id);
                    if (battery != null)
                    {
                        BatteryReport report = battery.GetReport();
                        if (report != null)
                        {
                            // Only the three capacity figures come from the WinRT report. Every
                            // other field is left at zero, empty or a default value that
                            // GetResponseFromThink may fill later.
                            var infoTemp = new BatteryInformationWinRT
                            {
                                ChargeStatus = 0,
                                RemainingCapacity = report.RemainingCapacityInMilliwattHours,
                                FullChargeCapacity = report.FullChargeCapacityInMilliwattHours,
                                Voltage = 0,
                                Wattage = 0,
                                Temperature = 0,
                                CycleCount = 0,
                                ManufactureName = string.Empty,
                                ManufactureDate = string.Empty,
                                FirstUsedDate = string.Empty,
                                BarCodingNumber = string.Empty,
                                DeviceChemistry = string.Empty,
                                DesignCapacity = report.DesignCapacityInMilliwattHours,
                                DesignVoltage = 0,
                                FirmwareVersion = string.Empty,
                                IsExpressCharging = false,
                                BatteryHealth = 0,
                                AcAdapterStatus = "Supported",
                                AcAdapterType = string.Empty,
                                AcWattage = 0,
                                FruPart = "",
                                ChargeCompletionTime = 0,
                                IsDlsPiCapable = false,
                                IsTemporaryChargeMode = false,
                                RemainingTime = 0,
                                RemainingPercent = 0,
                                LifePercent = 0,
                                WinrtReportNull = true,
                            };
                            response.BatteryList.Add(infoTemp);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // eat this exception.
                    Console.WriteLine("CacheBatteryInformation Exception " + deviceInfo.Name + " : " + ex.Message);
                }
            }

            return response;
        }
    }
}
