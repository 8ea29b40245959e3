/*
 * Provides one shared, lazily built set of string names for the APS contract: the contract name
 * and version, the command names, the data type names and the setting keys. Callers read them
 * through Get, which fills every property inside a lock before returning the instance. The private
 * setters mean values can only be assigned here, so every caller sees the same strings for the
 * whole process lifetime.
 */
namespace Evritra.Modern.Contracts.APS
{

    public class APSContractConstants
    {
        /// <summary>
        /// Created on the first Get and reused afterwards; the lock object below guards both
        /// creation and filling.
        /// </summary>
        private static APSContractConstants _contractConstants = null;
        private static readonly object _contractConstantsLock = new object();
        public string ContractName { get; private set; }
        public string ContractVersion { get; private set; }
        public string CommandNameGetCapabilities { get; private set; }
        public string CommandNameGetAPSSettings { get; private set; }
        public string CommandNameSetAPSSettings { get; private set; }
        public string CommandNameSendSnoozeCommand { get; private set; }
        public string CommandNameLaunchCPLCommand { get; private set; }        
        public string CommandNameGetShockStatus { get; private set; }
        public string CommandNameUnloadDriverDLL { get; private set; }
        public string DataTypeCommonResponse { get; private set; }
        public string DataTypeAPSRequest { get; private set; }
        public string DataTypeAPSResponse { get; private set; }        
        public string DataTypeCapabilityResponse { get; private set; }
        public string szIsAPSInstalled { get; private set; }        
        public string szSensorStatus { get; private set; }
        public string szPenAbility { get; private set; }
        public string szTouchAbility { get; private set; }
        public string szPSensorAbility { get; private set; }
        public string szNumberofHDDs { get; private set; }
        public string szIsAPSEnabled { get; private set; }
        public string szSensitivityRange { get; private set; }
        public string szSensitivitySetting { get; private set; }
        public string szAutoDisable { get; private set; }
        public string szSnoozeSetting { get; private set; }
        public string szSnoozeTime { get; private set; }
        public string szPenSetting { get; private set; }
        public string szPenDelayTime { get; private set; }
        public string szTouchSetting { get; private set; }
        public string szPSensorSetting { get; private set; }
        public string szShockStatus { get; private set; }
        public string szPrevShockStatus { get; private set; }
        

        /// <summary>
        /// Check, create and fill all happen under one lock, so two threads calling Get at once get
        /// the same instance and neither sees it half filled.
        /// </summary>
        public static APSContractConstants Get
        {
            get
            {
                lock (_contractConstantsLock)
                {
                if (_contractConstants == null)
                {
                    // Assignments run right after construction and before the instance is
                    // returned, so the empty-looking constructor is not a problem for callers.
                    _contractConstants = new APSContractConstants();
                    {
                        // Contract identity that a request must match to reach this handler.
                        _contractConstants.ContractName = "SystemManagement.APS";
                        _contractConstants.ContractVersion = "1.0.0.0";
                        // Command verbs sent in requests; GetAPSSettings and SetAPSSettings are
                        // assigned in swapped order compared with their declarations, which has no
                        // effect on the values.
                        _contractConstants.CommandNameGetCapabilities = "Get-Capability";
                        _contractConstants.CommandNameSetAPSSettings = "Set-APSSetting";
                        _contractConstants.CommandNameGetAPSSettings = "Get-APSSetting";
                        _contractConstants.CommandNameSendSnoozeCommand = "Send-SnoozeCommand";
                        _contractConstants.CommandNameLaunchCPLCommand = "Run-CPLCommand";                        
                        _contractConstants.CommandNameGetShockStatus = "Get-ShockStatus";
                        _contractConstants.CommandNameUnloadDriverDLL = "UnloadAPSDriver";
                        // These strings match the class names CapabilityResponse,
                        // APSSettingsRequest, APSSettingsResponse and CommonResponse, so a data
                        // type string can name the payload type.
                        _contractConstants.DataTypeCapabilityResponse = "CapabilityResponse";
                        _contractConstants.DataTypeAPSRequest = "APSSettingsRequest";
                        _contractConstants.DataTypeAPSResponse = "APSSettingsResponse";
                        _contractConstants.DataTypeCommonResponse = "CommonResponse";
                        // Key strings used in Setting and Capability key attributes.
                        _contractConstants.szIsAPSInstalled = "IsAPSInstalled";
                        _contractConstants.szSensorStatus = "SensorStatus";
                        _contractConstants.szPenAbility = "PenAbility";
                        _contractConstants.szTouchAbility = "TouchAbility";
                        _contractConstants.szPSensorAbility = "PSensorAbility";
                        // The property name says number of HDDs but the key sent is just "HDD".
                        _contractConstants.szNumberofHDDs = "HDD";
                        _contractConstants.szIsAPSEnabled = "IsAPSEnabled";
                        _contractConstants.szSensitivityRange = "SensitivityRange";
                        _contractConstants.szSensitivitySetting = "ManualSensitivitySetting";
                        _contractConstants.szAutoDisable = "AutoDisable";
                        _contractConstants.szSnoozeSetting = "SnoozeSetting";
                        _contractConstants.szSnoozeTime = "SnoozeTime";
                        _contractConstants.szPenSetting = "PenSetting";
                        _contractConstants.szPenDelayTime = "PenDelayTime";
                        _contractConstants.szTouchSetting = "TouchSetting";
                        _contractConstants.szPSensorSetting = "PSensorSetting";
                        _contractConstants.szShockStatus = "ShockStatus";
                        _contractConstants.szPrevShockStatus = "PrevShockStatus";                        
                        
                    }
                }

                return _contractConstants;
                }
            }
        }
    }
}
