/*
 * Holds the contract name, version, command names, value names and data-type names of the display
 * contract in one lazily created instance, read through Get by the dispatcher.
 */
namespace PelvaTia.PayloadTypes.Spectrum
{
    public class OLEDContractConstants
    {
        /// <summary>
        /// Backing field for the shared instance; it is null until Get is first read.
        /// </summary>
        private static OLEDContractConstants _contractConstants;
        public static OLEDContractConstants Get
        {
            get
            {
                // The ??= pattern takes no lock. Racing first reads may each build an instance,
                // but every instance holds identical values and the last one stored wins.
                return _contractConstants ?? (_contractConstants =
                    new OLEDContractConstants
                    {
                        ContractName = "SystemManagement.Spectrum",
                        ContractVersion = "1.0.0.0",
                        CommandNameGetCapability = "Get-Capability",
                        CommandNameGetDisplaySettings = "Get-DisplaySettings",
                        CommandNameGetDisplaySettingsOnSystemChange = "Get-DisplaySettingsOnSystemChange",
                        CommandNameSetDisplaySettings = "Set-DisplaySettings",
                        CommandNameResetDisplaySettings = "Reset-DisplaySettings",

                        ValBrightness = "Brightness",
                        ValBackGroundOverlayWindow = "BackGroundOverlayWindow",
                        ValTaskbarOverlayWindow = "TaskbarOverlayWindow",
                        ValMoveTaskbar = "MoveTaskbar",

                        DataTypeCommonResponse = "CommonResponse",
                        DataTypeOLEDRequest = "OLEDSettingsRequest",
                        DataTypeOLEDResponse = "OLEDSettingsResponse",
                        DataTypeCapabilityResponse = "CapabilityResponse",   
                    });
            }
        }

        /// <summary>
        /// Private setters mean values can only come from the initializer in Get, so callers always
        /// see fixed strings.
        /// </summary>
        public string ContractName { get; private set; }
        public string ContractVersion { get; private set; }

        /// <summary>
        /// The per-feature get and set command names here, and CommandNameGetAll and
        /// CommandNameSetAll, are not assigned in the initializer and so read as null; the
        /// dispatcher keys only on the five command names that are set.
        /// </summary>
        public string CommandNameGetBrightness { get; private set; }
        public string CommandNameSetBrightness { get; private set; }
        public string CommandNameGetBackGroundOverlayWindow { get; private set; }
        public string CommandNameSetBackGroundOverlayWindow { get; private set; }
        public string CommandNameGetTaskbarOverlayWindow { get; private set; }
        public string CommandNameSetTaskbarOverlayWindow { get; private set; }
        public string CommandNameGetMoveTaskbar { get; private set; }
        public string CommandNameSetMoveTaskbar { get; private set; }
        public string CommandNameGetCapability { get; private set; }
        public string CommandNameGetDisplaySettings { get; private set; }
        public string CommandNameGetDisplaySettingsOnSystemChange { get; private set; }
        public string CommandNameSetDisplaySettings { get; private set; }
        public string CommandNameResetDisplaySettings { get; private set; }
        public string CommandNameGetAll { get; private set; }
        public string CommandNameSetAll { get; private set; }

        /// <summary>
        /// Names of the request and reply data types, set to fixed strings in the initializer.
        /// </summary>
        public string DataTypeOLEDRequest { get; private set; }
        public string DataTypeOLEDResponse { get; private set; }
        public string DataTypeCapabilityResponse { get; private set; }
        public string DataTypeCommonResponse { get; private set; }

        /// <summary>
        /// Names of the individual display values: brightness, the background and taskbar overlay
        /// windows, and taskbar move.
        /// </summary>
        public string ValBrightness { get; private set; }
        public string ValBackGroundOverlayWindow { get; private set; }
        public string ValTaskbarOverlayWindow { get; private set; }
        public string ValMoveTaskbar { get; private set; }
    }
}
