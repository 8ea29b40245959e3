/*
 * Reads and changes firmware settings through WMI classes in root\WMI, with every WMI call going
 * through the injected IWmiProvider. Each operation first resolves an object by querying its class
 * for the first InstanceName, then calls a method or reads rows of "Name,Value" settings; writes
 * through the setting class go one item at a time and are committed by a separate save call.
 * Replies from the assistant class are packed integers whose bit 31 reports command success.
 * Construction itself makes WMI calls to report whether a discrete GPU is present. Most failures
 * are logged and returned as false, empty values or CommandStatus false rather than thrown.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities;
using SelveZo.PayloadTypes;
using SelveZo.ContractHandlers;
using SelveZo.Bios;

namespace SelveZo.WMI
{
    class WmiAgent
    {
        #region var

        const string WmiNamespace = "root\\WMI";
        const string WmiClassEvritraBiosSetting = "Evritra_BiosSetting";
        const string WmiClassEvritraGameZone = "EVRITRA_GAMEZONE_DATA";
        const string WmiClassEvritraSetBiosSetting = "Evritra_SetBiosSetting";
        const string WmiClassEvritraSaveBiosSetting = "Evritra_SaveBiosSettings";
        const string WmiClassEvritraBiosAssistant = "EVRITRA_BIOS_ASSISTANT";
        const string WmiClassGetBiosSelections = "Evritra_GetBiosSelections";
        const string WmiClassBiosPasswordSettings = "Evritra_BiosPasswordSettings";

        /// <summary>
        /// Assigned in the constructor before InitDGPUStatus runs, which depends on it already
        /// being set.
        /// </summary>
        private IWmiProvider _wmiProvider;

        /// <summary>
        /// Setting names that GetIOControlItems looks for, compared case-insensitively with the
        /// text before the first comma of each settings row.
        /// </summary>
        private readonly string[] _smbIOControlItems = new string[]
        {
            "WirelessLAN",
            "EthernetLAN",
            "WirelessWAN",
            "Bluetooth",
            "USBPort",
            "MemoryCardSlot",
            "SmartCardSlot",
            "IntegratedCamera",
            "Microphone",
            "FingerprintReader",
            "Thunderbolt(TM)"
        };

        /// <summary>
        /// A second name set searched after the first one, so its matches come later in
        /// GetIOControlItems' result.
        /// </summary>
        private readonly string[] _tpeIOControlItems = new string[]
        {
            "EthernetLANAccess",
            "WirelessLANAccess",
            "WirelessWANAccess",
            "BluetoothAccess",
            "USBPortAccess",
            "MemoryCardSlotAccess",
            "SmartCardSlotAccess",
            "IntegratedCameraAccess",
            "IntegratedAudioAccess",
            "MicrophoneAccess",
            "FingerprintReaderAccess",
            "ThunderboltAccess",
            "IOAccessTouchPanel",
            "NfcAccess"
        };

        #endregion

        public WmiAgent(IWmiProvider wmiProvider)
        {
            _wmiProvider = wmiProvider;
            // InitDGPUStatus and the notify call it makes catch their own errors, so construction
            // succeeds even when WMI fails; it still costs up to four WMI round trips per
            // instance.
            InitDGPUStatus();
        }

        /// <summary>
        /// Gets a the binary mask by the number of valid bits
        /// </summary>
        /// <param name="len">Significant bit length</param>
        /// <returns>result</returns>
        private static int GetMask(int len = 1)
        {
            // Builds len low-order one bits by shifting and incrementing: len 3 gives 0b111 = 7,
            // len 8 gives 0xFF, and zero or negative len gives 0.
            int mask = 0;
            if (len <= 0)      {   return mask;            }
            for(int i = 0; i < len; ++i)
            {
                mask <<= 1;
                ++mask;
            }
            return mask;
        }

        /// <summary>
        /// Gets the sub bit.
        /// </summary>
        /// <param name="_Resource">The source data.</param>
        /// <param name="Start">The start position.</param>
        /// <param name="len">The number of significant bit.</param>
        /// <returns>sub bit value</returns>
        private static int GetIntegerSomeBit(uint _Resource, int Start, int len = 1)
        {
            // Shifts the field down to bit 0 and masks it: for 0x00AB1234 with Start 16 and len 8,
            // (0x00AB1234 >> 16) & 0xFF = 0xAB.
            int nMask = GetMask(len);
            return (int)(_Resource >> Start) & nMask;
        }

        #region GPU advance
        public bool AdvancedGPUCapbility(ref AdvancedGPUCapbilityData data)
        {
            bool bSuccess = false;
            try
            {
                string instanceName = GetInstanceName(WmiClassEvritraBiosAssistant);
                string strRet = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraBiosAssistant, instanceName, "GetCapabilityValue", null, "Data");
                LogUtil.Logger.Info("WmiAgent GetBiosCapability WMI return: " + strRet);
                // Bits 16–23 of the capability value hold a version byte, high nibble major and
                // low nibble minor: 0x00AB1234 gives 0xAB, so MajorVer 10 and MinorVer 11. A null
                // or non-numeric reply throws in uint.Parse and the method returns false.
                int nData = GetIntegerSomeBit(uint.Parse(strRet), 16, 8);
                data.MajorVer = GetIntegerSomeBit((uint)nData, 4, 4);
                data.MinorVer = GetIntegerSomeBit((uint)nData, 0, 4);

                // The version fields are already written when this second call runs, so a failure
                // here leaves data with a version but no modes while returning false.
                instanceName = GetInstanceName(WmiClassGetBiosSelections);
                Dictionary<string, string> dictwmiParam = new Dictionary<string, string>();
                dictwmiParam["Item"] = "GraphicsDevice";
                strRet = _wmiProvider.CallMethod(WmiNamespace,
                    WmiClassGetBiosSelections,
                    instanceName,
                    "GetBiosSelections",
                    dictwmiParam,
                    "Selections");
                // The selections reply is comma-separated; entries are trimmed and appended to
                // what SupportedGPUMode already holds, so reusing one data object accumulates
                // entries.
                string[] items = strRet.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string supportItem in items)
                {
                    data.SupportedGPUMode.Add(supportItem.Trim());
                }
                bSuccess = true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent AdvancedGPUCapbility failed. " + ex.Message);
            }
            return bSuccess;

        }

        public string GetAdvancedGPUMode()
        {
            try
            {
                string wmiQuery = "SELECT * FROM " + WmiClassEvritraBiosSetting;
                List<string> currentSettings = _wmiProvider.QueryData(WmiNamespace, wmiQuery, "CurrentSetting");
                string graphicDevice = string.Empty;
                if (currentSettings != null && currentSettings.Count > 0)
                {
                    // Takes the first CurrentSetting row containing "GraphicsDevice" anywhere; if
                    // none does, Find returns null, the Split below throws and the catch returns
                    // an empty string.
                    graphicDevice = currentSettings.Find(item => item.Contains("GraphicsDevice"));
                }
                LogUtil.Logger.Info("WmiAgent GetAdvancedGPUMode: " + graphicDevice);

                string[] items = graphicDevice.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                // Only a row with exactly two comma parts is reduced to its value, so
                // "GraphicsDevice,X" yields "X"; any other shape comes back as the whole row.
                if (items.Length == 2)
                {
                    graphicDevice = items[1].Trim();
                }
                return graphicDevice;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent GetAdvancedGPUMode Exception. " + ex.Message);
            }
            return string.Empty;
        }

        public bool SetAdvancedGPUMode(AdvancedGPUModeStatusData request)
        {
            // Sends the trimmed mode as a single GraphicsDevice setting, so SetIOControlItem
            // writes it and then saves; true needs both replies to be "Success".
            var Ctrls = new IOControlItem {
                ItemName = "GraphicsDevice",
                ItemValue = request.GpuMode.Trim(),
            };
            IOControlItem[] Ctrlitems = new IOControlItem[] { Ctrls };
            var ctrldata = new IOControlRequest
            {
                IOControlItems = Ctrlitems
            };
            return SetIOControlItem(ctrldata);
        }

        public bool SetGPUMode(GPUModeStatusData request, List<ProcessItem> processList = null)
        {
            bool result;
            try
            {
                var instanceName = GetInstanceName(WmiClassEvritraGameZone);
                if (request != null)
                {
                    // A discrete-only request goes straight to the assistant GPUMode function with
                    // "01"; nothing is read back and the result is the reply's bit 31.
                    if (request.IGPUMode == GPUModeStatus.DGPUMode)
                    {
                        result = SetAssistantValue(FunctionID.GPUMode, "01").CommandStatus;
                    }
                    else
                    {
                        bool ret = true;
                        // The current mode decides the extra steps: when it is DGPUMode, "02" is
                        // first sent through the assistant, and the game-zone change follows only
                        // if that succeeded.
                        GPUModeStatus initGPUStatus = GetGPUMode();
                        if (initGPUStatus == GPUModeStatus.DGPUMode)
                        {
                            ret = SetAssistantValue(FunctionID.GPUMode, "02").CommandStatus;
                        }
                        if (ret)
                        {
                            // The mode parameter is the requested enum's numeric value as a
                            // decimal string.
                            Dictionary<string, string> dictwmiParam = new Dictionary<string, string>
                            {
                                ["mode"] = string.Format("{0}", (int)request.IGPUMode)
                            };
                            // The process check applies only when the current mode is UnKnown or
                            // AutoMode and IGPUOnlyMode is requested; the caller's list is passed
                            // to GPUInfoHandler.GPUProcessInfo, and a non-empty list afterwards
                            // returns false before anything is written.
                            if (initGPUStatus == GPUModeStatus.UnKnown || initGPUStatus == GPUModeStatus.AutoMode)
                            {
                                if (request.IGPUMode == GPUModeStatus.IGPUOnlyMode)
                                {
                                    GPUInfoHandler.GPUProcessInfo(processList);
                                    if ((processList?.Count ?? 0) != 0)
                                    {
                                        LogUtil.Logger.Info($"XXXXX    Init: {initGPUStatus}    Request: {request.IGPUMode}    Return: {initGPUStatus}");
                                        return false;
                                    }
                                }
                            }
                            // The set call's reply is ignored; success is judged by reading the
                            // mode back and comparing its text with the requested number, so a
                            // request whose value is 2 succeeds only if the read returns "2".
                            _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraGameZone, instanceName, "SetIGPUModeStatus", dictwmiParam, "Data");
                            string strRet = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraGameZone, instanceName, "GetIGPUModeStatus", null, "Data");
                            int intRet = -1;
                            // The parsed number only feeds the log line; the result compares
                            // strings.
                            int.TryParse(strRet, out intRet);
                            LogUtil.Logger.Info($"XXXXX    Init: {initGPUStatus}    Request: {request.IGPUMode}    Return: {(GPUModeStatus)intRet}");
                            result = strRet == string.Format("{0}", (int)request.IGPUMode);
                        }
                        else
                        {
                            LogUtil.Logger.Info($"WmiAgent SetGPUMode Set IGPU value failed.");
                            result = false;
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Error("WmiAgent SetGPUMode request is null.");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent SetGPUMode failed. " + ex.Message);
                result = false;
            }
            return result;
        }

        public GPUModeStatus GetGPUMode()
        {
            try
            {
                string wmiQuery = "SELECT * FROM " + WmiClassEvritraBiosSetting;
                List<string> currentSettings = _wmiProvider.QueryData(WmiNamespace, wmiQuery, "CurrentSetting");
                string graphicDevice = string.Empty;
                if (currentSettings != null && currentSettings.Count > 0)
                {
                    graphicDevice = currentSettings.Find(item => item.Contains("GraphicsDevice"));
                }
                LogUtil.Logger.Info("WmiAgent GetGPUMode graphicDevice: " + graphicDevice);

                // A missing GraphicsDevice row, or one naming neither mode family, stays UnKnown.
                var iGPUMode = GPUModeStatus.UnKnown;
                if (!string.IsNullOrEmpty(graphicDevice))
                {
                    // Spaces are removed before matching, so "Switchable Graphics" and
                    // "SwitchableGraphics" match alike; matching ignores case and searches
                    // anywhere in the row.
                    var mode = graphicDevice.Replace(" ", string.Empty);
                    if (mode.IndexOf("SwitchableGraphics", StringComparison.OrdinalIgnoreCase) >= 0 || mode.IndexOf("DynamicGraphics", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        string instanceName = GetInstanceName(WmiClassEvritraGameZone);
                        string strRet = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraGameZone, instanceName, "GetIGPUModeStatus", null, "Data");
                        // The finer switchable or dynamic state is cast to GPUModeStatus without
                        // checking that it names a member; a non-numeric reply throws and ends in
                        // UnKnown.
                        iGPUMode = (GPUModeStatus)uint.Parse(strRet);
                    }
                    else if (mode.IndexOf("DiscreteGraphics", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        iGPUMode = GPUModeStatus.DGPUMode;
                    }
                }
                return iGPUMode;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent GetGPUMode failed. " + ex.Message);
            }
            return GPUModeStatus.UnKnown;
        }

        public bool SetIOControlItem(IOControlRequest ctrlData)
        {
            try
            {
                // Resolved once and reused for every item; the save class needs its own instance
                // name, fetched below.
                string instanceName = GetInstanceName(WmiClassEvritraSetBiosSetting);
                string strRet = string.Empty;
                bool allOK = true;
                foreach (var item in ctrlData.IOControlItems)
                {
                    string objParam = string.Empty;
                    // Each item goes out as its own "Name,Value;" string in array order, e.g.
                    // "Bluetooth,V;".
                    objParam = item.ItemName + "," + item.ItemValue + ";";
                    Dictionary<string, string> dictwmiParam = new Dictionary<string, string> { ["parameter"] = objParam };
                    strRet = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraSetBiosSetting, instanceName, "SetBiosSetting", dictwmiParam, "return");
                    LogUtil.Logger.Info("SetIOControlItem Set " + item.ItemName + " result: " + strRet + ".");
                    // Stops at the first reply other than "Success"; items already written in this
                    // call are not undone here, and no save is issued.
                    if (strRet != "Success")
                    {
                        allOK = false;
                        break;
                    }
                }
                if (allOK)
                {
                    // The save runs only after every write succeeded, including an empty
                    // IOControlItems array, where it is the only call made; its parameter is a
                    // lone ";".
                    Dictionary<string, string> dictSaveParam = new Dictionary<string, string> { ["parameter"] = ";" };
                    instanceName = GetInstanceName(WmiClassEvritraSaveBiosSetting);
                    strRet = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraSaveBiosSetting, instanceName, "SaveBiosSettings", dictSaveParam, "return");
                    LogUtil.Logger.Info("SetIOControlItem save setting result: " + strRet + ".");
                    return (strRet == "Success");
                }
                return false;
            }
            catch (Exception ex)
            {
                // A null request or items array, or any provider exception, ends here with false.
                LogUtil.Logger.Error("WmiAgent SetIOControlItem failed. " + ex.Message);
                return false;
            }
        }

        public IOControlItem[] GetIOControlItems()
        {
            List<IOControlItem> ioItems = new List<IOControlItem>();
            try
            {
                string wmiQuery = "SELECT * FROM " + WmiClassEvritraBiosSetting;
                List<string> currentSettings = _wmiProvider.QueryData(WmiNamespace, wmiQuery, "CurrentSetting");

                if (currentSettings != null && currentSettings.Count > 0)
                {
                    List<string> ctrlItems = new List<string>();
                    ctrlItems.AddRange(_smbIOControlItems);
                    ctrlItems.AddRange(_tpeIOControlItems);
                    // Output follows the order of the two name lists, not query order; each name
                    // takes the first row whose first field matches it ignoring case, so names
                    // without a row are omitted and later duplicate rows ignored.
                    foreach (string item in ctrlItems)
                    {
                        foreach (string subitem in currentSettings)
                        {
                            string[] items = subitem.Split(new char[] { ',' });
                            if (items != null && items.Length > 1 && String.Compare(items[0], item, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                var ctrlItem = new IOControlItem
                                {
                                    ItemName = items[0],
                                    ItemValue = items[1]
                                };
                                ioItems.Add(ctrlItem);
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the query can throw here, before any item is added, so failure yields an
                // empty array rather than null.
                LogUtil.Logger.Error("WmiAgent GetIOControlItems failed. " + ex.Message);
            }
            return ioItems.ToArray();
        }

        public BiosSettings GetFnCtrlSwap()
        {
            // Carries CommandStatus plus FnCtrlSwaped decoded from bit 0 of the reply.
            return GetAssistantValue(FunctionID.FnCtrlSwap);

        }
        public BiosSettings SetFnCtrlSwap(BiosSettings bs)
        {
            // The flag is sent as "1" or "0"; the returned object carries only CommandStatus, not
            // the new flag value.
            string val = $"{(bs.FnCtrlSwaped ? 1 : 0)}";
            return SetAssistantValue(FunctionID.FnCtrlSwap, val);


        }
        public BiosSettings GetSuperBoost()
        {
            return GetAssistantValue(FunctionID.SuperBoost);

        }
        public BiosSettings SetSuperBoost(BiosSettings bs)
        {
            // Same encoding as SetFnCtrlSwap, with SuperBoostEnabled as the flag.
            string val = $"{(bs.SuperBoostEnabled ? 1 : 0)}";
            return SetAssistantValue(FunctionID.SuperBoost, val);
        }
        public BiosCapability GetBiosCapability()
        {
            BiosCapability result = new BiosCapability();
            try
            {
                string instanceName = GetInstanceName(WmiClassEvritraBiosAssistant);
                string strRet = _wmiProvider.CallMethod(WmiNamespace,
                    WmiClassEvritraBiosAssistant,
                    instanceName,
                    "GetCapabilityValue",
                    null,
                    "Data");
                LogUtil.Logger.Info("WmiAgent GetBiosCapability WMI return: " + strRet);

                var data = uint.Parse(strRet);
                // Bit 0 sets SupportSuperMode, bits 1–2 a two-bit SupportGPUMode value, bit 3
                // SupportFnCtrlSwap and bit 31 CommandStatus: 0x8000000B gives true, (0xB & 0x6)
                // >> 1 = 1, true and true.
                result.SupportSuperMode = (data & 0x1) == 0x1;
                result.SupportGPUMode = (data & 0x6) >> 1;
                result.SupportFnCtrlSwap = (data & 0x8) == 0x8;
                result.CommandStatus = (data & 0x80000000) == 0x80000000;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent GetBiosCapability failed. " + ex.Message);
                // Only uint.Parse can throw after the call, before any field is set, so the other
                // fields keep the new object's values.
                result.CommandStatus = false;
            }
            return result;
        }

        public BiosSettings CheckBiosPasswordSet()
        {
            BiosSettings res = new BiosSettings();
            try
            {

                string wmiQuery = "SELECT * FROM " + WmiClassBiosPasswordSettings;
                // Uses the first non-empty PasswordState value, since QueryData drops empty ones;
                // an empty list makes the index throw and a non-numeric value makes the conversion
                // throw, both ending in CommandStatus false.
                uint state = Convert.ToUInt32(_wmiProvider.QueryData(WmiNamespace, wmiQuery, "PasswordState")[0]);

                res.CommandStatus = true;
                // Only bit 1 is tested: state 3 or 2 gives true, state 1 or 0 gives false.
                res.PasswordState = (state & 0x2) == 0x2;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent CheckBiosPasswordSet failed. " + ex.Message);
                res.CommandStatus = false;
            }
            return res;
        }
        #endregion

        public void NotifyDGPUStatus(uint status)
        {
            try
            {
                string instanceName = GetInstanceName(WmiClassEvritraGameZone);
                Dictionary<string, string> dictwmiParam = new Dictionary<string, string>();
                dictwmiParam["status"] = string.Format("{0}", status);
                // The reply is only logged; callers get no sign of success or failure.
                string strRet = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraGameZone, instanceName, "NotifyDGPUStatus", dictwmiParam, "Data");
                LogUtil.Logger.Info("WmiAgent NotifyDGPUStatus result: " + strRet + ".");
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent NotifyDGPUStatus failed. " + ex.Message);
            }
        }

        private void InitDGPUStatus()
        {
            try
            {
                string instanceName = GetInstanceName(WmiClassEvritraGameZone);
                string gpuHWId = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraGameZone, instanceName, "GetDGPUHWId", null, "Data");
                LogUtil.Logger.Info("WmiAgent InitDGPUStatus gpuHWId: " + gpuHWId + ".");
                // The hardware id is judged by BiosHelper.CheckDGPUExist and passed on to
                // NotifyDGPUStatus as 1 when a discrete GPU exists, 0 otherwise.
                bool dGPUExist = BiosHelper.CheckDGPUExist(gpuHWId);
                LogUtil.Logger.Info($"WmiAgent InitDGPUStatus dGPUExist: {dGPUExist}.");
                NotifyDGPUStatus(dGPUExist ? (uint)1 : (uint)0);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent InitDGPUStatus failed. " + ex.Message);
            }
        }

        BiosSettings GetAssistantValue(FunctionID functionID)
        {
            try
            {
                string instanceName = GetInstanceName(WmiClassEvritraBiosAssistant);
                // The function is chosen by its numeric FunctionID, sent as a decimal string under
                // IndexData.
                Dictionary<string, string> dictwmiParam = new Dictionary<string, string> { ["IndexData"] = string.Format("{0}", (uint)functionID) };
                string strRet = _wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraBiosAssistant, instanceName, "GetValue", dictwmiParam, "Data");
                var data = uint.Parse(strRet);
                var res = new BiosSettings
                {
                    CommandStatus = (data & 0x80000000) == 0x80000000
                };
                // Bit 31 is decoded for every function, bit 0 only for FnCtrlSwap and SuperBoost;
                // other IDs return just the status. Reply 0x80000001 for FnCtrlSwap sets both
                // CommandStatus and FnCtrlSwaped.
                if (functionID == FunctionID.FnCtrlSwap)
                {
                    res.FnCtrlSwaped = (data & 0x1) == 0x1;
                }
                else if (functionID == FunctionID.SuperBoost)
                {
                    res.SuperBoostEnabled = (data & 0x1) == 0x1;
                }
                return res;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent GetAssistantValue failed. " + ex.Message);
                return new BiosSettings() { CommandStatus = false };
            }
        }

        BiosSettings SetAssistantValue(FunctionID functionID, string val)
        {
            try
            {
                string instanceName = GetInstanceName(WmiClassEvritraBiosAssistant);
                Dictionary<string, string> dictwmiParam = new Dictionary<string, string>();
                dictwmiParam["IndexData"] = string.Format("{0}", (uint)functionID);
                // A null value is sent as an empty string; SetGPUMode passes "01" or "02", the
                // toggle setters "1" or "0".
                dictwmiParam["ValueData"] = val ?? "";
                // Only bit 31 of ReturnData is decoded; a null or non-numeric reply throws in
                // uint.Parse and becomes CommandStatus false.
                var data = uint.Parse(_wmiProvider.CallMethod(WmiNamespace, WmiClassEvritraBiosAssistant, instanceName, "SetValue", dictwmiParam, "ReturnData"));
                return new BiosSettings
                {
                    CommandStatus = (data & 0x80000000) == 0x80000000
                };

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent SetAssistantValue failed. " + ex.Message);
                return new BiosSettings() { CommandStatus = false };
            }
        }

        private string GetInstanceName(string className)
        {
            try
            {
                string wmiQuery = "SELECT * FROM " + className;
                List<string> instanceNames = _wmiProvider.QueryData(WmiNamespace, wmiQuery, "InstanceName");
                // Only the first instance is used when several exist; the empty string returned
                // otherwise makes CallMethod address the class by name alone.
                if (instanceNames != null && instanceNames.Count > 0)
                {
                    return instanceNames[0];
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("WmiAgent GetInstanceName failed. " + ex.Message);
            }
            return string.Empty;
        }
    }
}
