/*
 * Collects battery and power capability facts from the BatteryAgent and PowerAgent singletons into
 * a list of key/value pairs and returns it as the JSON payload of a success response. Each value
 * is a string: bool ToString gives "True" or "False", and the literal "null" marks a check that
 * could not be made. Some keys appear only under conditions, so a consumer must treat a missing
 * key as its own case. Any exception turns into the response built by
 * RequestDispatcher.HandleException instead.
 */
using BatteryManagementContract.BatteryManagement;
using IdeaNotebookAddin.Entry;
using IdeaPowerAgent;
using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Contracts.Keyboard;
using Evritra.Modern.Contracts.Power;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.SerializeUtil;
using System;

namespace IdeaNotebookAddin.ContractHandlers
{
    public static class MetricsHandler
    {
        public static Response GetCapabilityMetrics(string payload,
            Action<Response> progressCallback = null)
        {
            try
            {
                var metricsCapabilityList = new MetricsCapabilityList();
                var batteryAgent = BatteryAgent.GetInstance();
                var powerAgent = PowerAgent.GetInstance();
                // The driver check is read once here and reused below to decide whether the BIOS
                // rapid charge query is made at all.
                var isDriverInstalled = batteryAgent.IsEmDriverInstalled();
                // The service status is read up front; the switch further down maps its known
                // values to text.
                var serviceStatus = PowerAgent.GetServiceStatus();

                metricsCapabilityList.CapabilityList.Add(new Capability
                {
                    Key = BatteryManagementCapabilityKey.IsEmDriverInstalled.ToString(),
                    Value = isDriverInstalled.ToString()
                });

                // The value is stored inverted: "True" means the support list check returned
                // false.
                metricsCapabilityList.CapabilityList.Add(new Capability
                {
                    Key = BatteryManagementCapabilityKey.IsConservationModeInBlacklist.ToString(),
                    Value = (!batteryAgent.DoesSupportConservationModeFromList()).ToString()
                });

                //Battery Care Mode
                var supportConservationMode = batteryAgent.DoesSupportConservationMode();
                metricsCapabilityList.CapabilityList.Add(new Capability
                {
                    Key = BatteryManagementCapabilityKey.SupportConservationMode.ToString(),
                    Value = supportConservationMode.ToString()
                });

                //Conservation Over Charge capability
                if (supportConservationMode)
                {
                    // ConservationOverCharge is evaluated only when conservation mode is
                    // supported, the current charge mode is Conservation and the first battery
                    // reports BATTERY_CHARGE; a null result at any step skips it.
                    var chargeModeResponse = batteryAgent.GetBatteryChargeMode();
                    if (chargeModeResponse?.BatteryChargeMode == BatteryChargeModeType.Conservation)
                    {
                        var chargeInfo = batteryAgent.GetBatteryInformation();
                        if (chargeInfo?.BatteryInformationList?.Length > 0 &&
                            chargeInfo.BatteryInformationList[0]?.ChargeStatus ==
                            BatteryChargeStatusType.BATTERY_CHARGE)
                        {
                            // This is a bit test on the capability mask: it is true only if every
                            // bit of NewConservationMode is set in Capabilities.
                            var conservationModeResult =
                                (batteryAgent.GetBatteryManagementCapability().Capabilities &
                                 (int)BatteryManagementCapabilityValue.NewConservationMode) ==
                                (int)BatteryManagementCapabilityValue.NewConservationMode;

                            // The threshold depends on that bit: above 80 percent when it is set,
                            // above 60 percent when it is not. For example, at 70 percent the key
                            // is added without the bit and omitted with it. A null
                            // RemainingPercent never adds it, and the key is never written as
                            // "False".
                            if ((chargeInfo.BatteryInformationList[0].RemainingPercent != null
                                 && conservationModeResult
                                 && (int)chargeInfo.BatteryInformationList[0].RemainingPercent > 80)
                                || ((chargeInfo.BatteryInformationList[0].RemainingPercent != null
                                     && !conservationModeResult
                                     && (int)chargeInfo.BatteryInformationList[0].RemainingPercent > 60)))
                            {
                                metricsCapabilityList.CapabilityList.Add(new Capability
                                {
                                    Key = BatteryManagementCapabilityKey.ConservationOverCharge.ToString(),
                                    Value = true.ToString()
                                });
                            }
                        }
                    }
                }


                // Without the driver the BIOS query is skipped, and the value is the string
                // "null", not "False".
                var biosRapidCharge = isDriverInstalled ? batteryAgent.DoesBiosSupportRapidCharge().ToString() : "null";
                var softwareRapidCharge = batteryAgent.DoesSupportRapidChargeMode().ToString();

                metricsCapabilityList.CapabilityList.Add(new Capability
                {
                    Key = BatteryManagementCapabilityKey.BiosSupportRapidCharge.ToString(),
                    Value = biosRapidCharge,
                });
                metricsCapabilityList.CapabilityList.Add(new Capability
                {
                    Key = BatteryManagementCapabilityKey.SupportRapidCharge.ToString(),
                    Value = softwareRapidCharge,
                });

                var ItsRegistryExists = PowerAgent.DoesITSRegistryExist().ToString();
                var ItsServiceStatus = "null";
                // Status values other than the three listed leave the text as "null".
                switch (serviceStatus)
                {
                    case PowerAgent.SERVICE_STATUS_RUNNING:
                        ItsServiceStatus = "Running";
                        break;
                    case PowerAgent.SERVICE_STATUS_NOT_INSTALLED:
                        ItsServiceStatus = "NotInstalled";
                        break;
                    case PowerAgent.SERVICE_STATUS_NOT_RUNNING:
                        ItsServiceStatus = "NotRunning";
                        break;
                }
                metricsCapabilityList.CapabilityList.Add(new Capability
                {
                    Key = BatteryManagementCapabilityKey.ItsRegistryExists.ToString(),
                    Value = ItsRegistryExists
                });

                metricsCapabilityList.CapabilityList.Add(new Capability
                {
                    Key = BatteryManagementCapabilityKey.ItsServiceStatus.ToString(),
                    Value = ItsServiceStatus
                });

                var itsResponse = powerAgent.GetITSMode(new PowerSettingsRequest { UISupportGeekMode = true });
                // A null response or a null ErrorCode falls to the else branch, which writes
                // DriverSupportIts as "null", SupportIts as "False" and no IsDispatcher key.
                if(itsResponse != null && itsResponse.ErrorCode != null)
                {
                    // Driver support means the reported mode is at least DispatcherTargetMode in
                    // enum order; a null SupportedMmcMode compares as false.
                    bool driverSupportIts = itsResponse.SupportedMmcMode >= SupportedMmcModeType.DispatcherTargetMode;
                    // Full support also needs ErrorCode 0, so a nonzero error reports driver
                    // support without overall support.
                    bool supportIts = (int)itsResponse.ErrorCode == 0 && driverSupportIts;
                    bool isDispatcher = false;
                    // This is an exact, case-sensitive comparison with "dispatcher".
                    if (itsResponse.WorkingDriver == "dispatcher")
                    {
                        isDispatcher = true;
                    }
                    metricsCapabilityList.CapabilityList.Add(new Capability
                    {
                        Key = BatteryManagementCapabilityKey.DriverSupportIts.ToString(),
                        Value = driverSupportIts.ToString(),
                    });
                    metricsCapabilityList.CapabilityList.Add(new Capability
                    {
                        Key = BatteryManagementCapabilityKey.SupportIts.ToString(),
                        Value = supportIts.ToString(),
                    });
                    metricsCapabilityList.CapabilityList.Add(new Capability
                    {
                        Key = BatteryManagementCapabilityKey.IsDispatcher.ToString(),
                        Value = isDispatcher.ToString(),
                    });
                }
                else
                {
                    metricsCapabilityList.CapabilityList.Add(new Capability
                    {
                        Key = BatteryManagementCapabilityKey.DriverSupportIts.ToString(),
                        Value = "null",
                    });
                    metricsCapabilityList.CapabilityList.Add(new Capability
                    {
                        Key = BatteryManagementCapabilityKey.SupportIts.ToString(),
                        Value = false.ToString(),
                    });
                }

                // Capabilities appear in the payload in the order they were added above.
                return new Response
                {
                    ErrorCode = (int)ErrorCodeType.ErrorSuccess,
                    ErrorDesc = ErrorCodeType.ErrorSuccess.ToString(),
                    Payload = metricsCapabilityList.ToJson(),
                    Type = ResponseType.ACTION
                };
            }
            catch (Exception ex)
            {
                return RequestDispatcher.HandleException(ex);
            }
        }
    }
}
