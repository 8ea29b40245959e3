namespace NormeVik.Core
{
    /// <summary>
    /// Hardware scan plugin contract constants
    /// </summary>
    public sealed class ContractConstants
    {
        #region Singleton
        /// <summary>
        /// Holds the one shared instance; it stays null until Get is first read.
        /// </summary>
        private static ContractConstants _contractConstants;
        #endregion

        #region Properties

        /// <summary>
        /// Lazily builds the one shared instance on first access and returns that same object on
        /// every later call, so every caller reads the same names and keys.
        /// </summary>
        public static ContractConstants Get
        {
            get
            {
                // The null check and the assignment are not locked, so two threads reading Get at
                // the same moment can each build an instance; both carry identical values, so
                // either result serves.
                if (_contractConstants == null)
                {
                    // All values are fixed here in one object initializer; the setters are
                    // private, so nothing outside this class can change a name once it is built.
                    _contractConstants = new ContractConstants
                    {
                        ContractVersion = "2.0.0.0",
                        GeneralContractName = "SystemManagement.HardwareScan.General",
                        CommandNameGetItemsToScan = "Get-ItemsToScan",
                        CommandNameGetPreScanInformation = "Get-PreScanInformation",
                        CommandNameGetStatus = "Get-Status",
                        CommandNameDoScan = "Do-Scan",
                        DataTypeScanAvailability = "ScanAvailabilityResponse",
                        DataTypePreScanInformationResponse = "PreScanInformationResponse",
                        DataTypeScanResponse = "ScanResponse",
                        DataTypeHardwareScanStatusResponse = "HardwareScanStatusResponse",
                        AudioControllerContractName = "SystemManagement.HardwareScan.AudioController",
                        BatteryContractName = "SystemManagement.HardwareScan.Battery",
                        BluetoothContractName = "SystemManagement.HardwareScan.Bluetooth",
                        CpuContractName = "SystemManagement.HardwareScan.CPU",
                        DisplayContractName = "SystemManagement.HardwareScan.Display",
                        DisplayInterfaceContractName = "SystemManagement.HardwareScan.DisplayInterface",
                        FanContractName = "SystemManagement.HardwareScan.Fan",
                        FingerprintContractName = "SystemManagement.HardwareScan.Fingerprint",
                        MemoryContractName = "SystemManagement.HardwareScan.Memory",
                        MotherboardContractName = "SystemManagement.HardwareScan.Motherboard",
                        OpticalDriveContractName = "SystemManagement.HardwareScan.OpticalDrive",
                        PointingDevicesContractName = "SystemManagement.HardwareScan.PointingDevices",
                        RaidContractName = "SystemManagement.HardwareScan.RAID",
                        SensorsContractName = "SystemManagement.HardwareScan.Sensors",
                        StorageContractName = "SystemManagement.HardwareScan.Storage",
                        VideoCardContractName = "SystemManagement.HardwareScan.VideoCard",
                        WiredEthernetContractName = "SystemManagement.HardwareScan.WiredEthernet",
                        WirelessContractName = "SystemManagement.HardwareScan.Wireless",
                        SimCardContractName = "SystemManagement.HardwareScan.SimCard",
                        CommandNameGetFinalDoScanResponse = "GetFinalDoScanResponse",
                        CommandNameGetContractVersion = "GetContractVersion",
                        CommandNameCancelScan = "Cancel-Scan",
                        CommandNameGetDevicesRecoverBadSectors = "GetDevicesRecoverBadSectors",
                        CommandNameDoRecoverBadSectors = "DoRecoverBadSectors",
                        CommandNameGetPreviousResults = "GetPreviousResults",
                        CommandNameGetScanLog = "GetScanLog",
                        CommandNameCheckItemsForRecoverBadSectors = "HasItemsForRecoverBadSectors",
                        DataTypeFinalDoScanResponse = "FinalDoScanResponse",
                        DataTypeItemsToScanResponse = "ItemsToScanResponse",
                        DataTypeDoScanRequest = "DoScanRequest",
                        DataTypeDoScanResponse = "DoScanResponse",
                        DataTypePluginInfo = "PluginInfo",
                        DataTypeCancelScanResponse = "CancelScanResponse",
                        DataTypeRecoverBadSectorsRequest = "RecoverBadSectorsRequest",
                        DataTypeRecoverBadSectorsResponse = "RecoverBadSectorsResponse",
                        DataTypeDoRecoverBadSectorsResponse = "DoRecoverBadSectorsResponse",
                        DataTypeCheckItemsForRecoverBadSectors = "ItemsForRecoverBadSectors",
                        DataTypePreviousResults = "PreviousResults",

                        CpuKey = "TEST_CPU_BT_INSTRUCTION_TEST",
                        MemoryKey = "TEST_QUICK_RANDOM_PATTERN_TEST",
                        StorageKey = "TEST_TARGETED_READ_TEST",
                        MotherboardKey = "TEST_MOTHERBOARD_CHIPSET_TEST",
                        WirelessKey = "TEST_RADIO_ENABLED_TEST",
                        AudioControllerKey = "TEST_OUTPUT_STREAM_TEST",
                        BatteryKey = "TEST_BATTERY_HEALTH_TEST",
                        DisplayInterfaceKey = "TEST_EDID_CHECKSUM_TEST",
                        VideoCardKey = "TEST_VIDEO_MEMORY_TEST",
                        DisplayKey = "TEST_DISPLAY_RESOLUTION_FITTING_TEST",
                        BluetoothKey = "TEST_BLUETOOTH_SCAN_TEST",
                        WiredEthernetKey = "LINK_TEST",
                        SensorsKey = "ACCELEROMETER_NOISE_TEST",
                        RaidKey = "RAID_STATUS_TEST",
                        FanKey = "FAN_CONTROL_TEST",
                        SimCardKey = "NETWORK_SCAN_TEST"
                    };
                }

                // After the first call this returns the cached instance without rebuilding it.
                return _contractConstants;
            }
        }

        /// <summary>
        /// Gets the contract compatibility version
        /// </summary>
        /// <value>
        /// The version.
        /// </value>
        public string ContractVersion { get; private set; }

        /// <summary>
        /// Gets the general contract name
        /// </summary>
        /// <value>
        /// The name of the general contract.
        /// </value>
        public string GeneralContractName { get; private set; }

        /// <summary>
        /// Gets the name of the command name.
        /// </summary>
        /// <value>
        /// The name of the command name.
        /// </value>
        public string CommandNameGetItemsToScan { get; private set; }

        /// <summary>
        /// Gets the name of the command name.
        /// </summary>
        /// <value>
        /// The name of the command name.
        /// </value>
        public string CommandNameGetPreScanInformation { get; private set; }

        /// <summary>
        /// Gets the name of the command name.
        /// </summary>
        /// <value>
        /// The name of the command name.
        /// </value>
        public string CommandNameGetStatus { get; private set; }

        /// <summary>
        /// Gets the name of the command name.
        /// </summary>
        /// <value>
        /// The name of the command name.
        /// </value>
        public string CommandNameDoScan { get; private set; }

        /// <summary>
        /// Gets the name of the data type name.
        /// </summary>
        /// <value>
        /// The name of the data type name.
        /// </value>
        public string DataTypeScanAvailability { get; private set; }

        /// <summary>
        /// Gets the name of the data type name.
        /// </summary>
        /// <value>
        /// The name of the data type name.
        /// </value>
        public string DataTypePreScanInformationResponse { get; private set; }

        /// <summary>
        /// Gets the name of the data type name.
        /// </summary>
        /// <value>
        /// The name of the data type name.
        /// </value>
        public string DataTypeScanResponse { get; private set; }

        /// <summary>
        /// Gets the name of the data type name.
        /// </summary>
        /// <value>
        /// The name of the data type name.
        /// </value>
        public string DataTypeHardwareScanStatusResponse { get; private set; }

        /// <summary>
        /// Gets the audio controller contract name.
        /// </summary>
        /// <value>
        /// The audio controller contract name.
        /// </value>
        public string AudioControllerContractName { get; private set; }

        /// <summary>
        /// Gets the battery contract name.
        /// </summary>
        /// <value>
        /// The name of the battery contract.
        /// </value>
        public string BatteryContractName { get; private set; }

        /// <summary>
        /// Gets the bluetooth contract name.
        /// </summary>
        /// <value>
        /// The name of the bluetooth contract.
        /// </value>
        public string BluetoothContractName { get; private set; }

        /// <summary>
        /// Gets the CPU contract name.
        /// </summary>
        /// <value>
        /// The name of the CPU contract.
        /// </value>
        public string CpuContractName { get; private set; }

        /// <summary>
        /// Gets the display contract name.
        /// </summary>
        /// <value>
        /// The name of the display contract.
        /// </value>
        public string DisplayContractName { get; private set; }

        /// <summary>
        /// Gets the display interface contract name.
        /// </summary>
        /// <value>
        /// The name of the display interface contract.
        /// </value>
        public string DisplayInterfaceContractName { get; private set; }

        /// <summary>
        /// Gets the fan contract name.
        /// </summary>
        /// <value>
        /// The name of the fan contract.
        /// </value>
        public string FanContractName { get; private set; }

        /// <summary>
        /// Gets the fingerprint contract name.
        /// </summary>
        /// <value>
        /// The name of the fingerprint contract.
        /// </value>
        public string FingerprintContractName { get; private set; }

        /// <summary>
        /// Gets the memory contract name.
        /// </summary>
        /// <value>
        /// The name of the memory contract.
        /// </value>
        public string MemoryContractName { get; private set; }

        /// <summary>
        /// Gets the motherboard contract name.
        /// </summary>
        /// <value>
        /// The name of the motherboard contract.
        /// </value>
        public string MotherboardContractName { get; private set; }

        /// <summary>
        /// Gets the optical drive contract name.
        /// </summary>
        /// <value>
        /// The name of the optical drive contract.
        /// </value>
        public string OpticalDriveContractName { get; private set; }

        /// <summary>
        /// Gets the pointing devices contract name.
        /// </summary>
        /// <value>
        /// The name of the pointing devices contract.
        /// </value>
        public string PointingDevicesContractName { get; private set; }

        /// <summary>
        /// Gets the raid contract name.
        /// </summary>
        /// <value>
        /// The name of the raid contract.
        /// </value>
        public string RaidContractName { get; private set; }

        /// <summary>
        /// Gets the sensors contract name.
        /// </summary>
        /// <value>
        /// The name of the sensors contract.
        /// </value>
        public string SensorsContractName { get; private set; }

        /// <summary>
        /// Gets the storage contract name.
        /// </summary>
        /// <value>
        /// The name of the storage contract.
        /// </value>
        public string StorageContractName { get; private set; }

        /// <summary>
        /// Gets the video card contract name.
        /// </summary>
        /// <value>
        /// The name of the video card contract.
        /// </value>
        public string VideoCardContractName { get; private set; }

        /// <summary>
        /// Gets the wired ethernet contract name.
        /// </summary>
        /// <value>
        /// The name of the wired ethernet contract.
        /// </value>
        public string WiredEthernetContractName { get; private set; }

        /// <summary>
        /// Gets the wireless contract name.
        /// </summary>
        /// <value>
        /// The name of the wireless contract.
        /// </value>
        public string WirelessContractName { get; private set; }

        /// <summary>
        /// Gets the SIM Card contract name.
        /// </summary>
        /// <value>
        /// The name of the SIM Card contract.
        /// </value>
        public string SimCardContractName { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeItemsToScanResponse { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeDoScanRequest { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeDoScanResponse { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeFinalDoScanResponse { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypePluginInfo { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeRecoverBadSectorsRequest { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeRecoverBadSectorsResponse { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeDoRecoverBadSectorsResponse { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypePreviousResults { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeCheckItemsForRecoverBadSectors { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameGetFinalDoScanResponse { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameGetContractVersion { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameGetPreviousResults { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameGetScanLog { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameCancelScan { get; private set; }

        /// <summary>Gets the name of the data type name.</summary>
        /// <value>The name of the data type name.</value>
        public string DataTypeCancelScanResponse { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameGetDevicesRecoverBadSectors { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameDoRecoverBadSectors { get; private set; }

        /// <summary>Gets the name of the command name.</summary>
        /// <value>The name of the command name.</value>
        public string CommandNameCheckItemsForRecoverBadSectors { get; private set; }

        /// <summary>
        /// Gets the Audio Controller key.
        /// </summary>
        /// <value>
        /// The Audio Controller key.
        /// </value>
        public string AudioControllerKey { get; private set; }

        /// <summary>
        /// Gets the Battery key.
        /// </summary>
        /// <value>
        /// The Battery key.
        /// </value>
        public string BatteryKey { get; private set; }

        /// <summary>
        /// Gets the CPU key.
        /// </summary>
        /// <value>
        /// The CPU key.
        /// </value>
        public string CpuKey { get; private set; }

        /// <summary>
        /// Gets the Display Interface key.
        /// </summary>
        /// <value>
        /// The Display Interface key.
        /// </value>
        public string DisplayInterfaceKey { get; private set; }

        /// <summary>
        /// Gets the Display key.
        /// </summary>
        /// <value>
        /// The Display key.
        /// </value>
        public string DisplayKey { get; private set; }

        /// <summary>
        /// Gets the Memory key.
        /// </summary>
        /// <value>
        /// The Memory key.
        /// </value>
        public string MemoryKey { get; private set; }

        /// <summary>
        /// Gets the Motherboard key.
        /// </summary>
        /// <value>
        /// The Motherboard key.
        /// </value>
        public string MotherboardKey { get; private set; }

        /// <summary>
        /// Gets the Storage key.
        /// </summary>
        /// <value>
        /// The Storage key.
        /// </value>
        public string StorageKey { get; private set; }

        /// <summary>
        /// Gets the Video Card key.
        /// </summary>
        /// <value>
        /// The Video Card key.
        /// </value>
        public string VideoCardKey { get; private set; }

        /// <summary>
        /// Gets the Wireless key.
        /// </summary>
        /// <value>
        /// The Wireless key.
        /// </value>
        public string WirelessKey { get; private set; }

        /// <summary>
        /// Gets the Bluetooth key.
        /// </summary>
        /// <value>
        /// The Bluetooth key.
        /// </value>
        public string BluetoothKey { get; private set; }

        /// <summary>
        /// Gets the Wired Ethernet key.
        /// </summary>
        /// <value>
        /// The Wired Ethernet key.
        /// </value>
        public string WiredEthernetKey { get; private set; }

        /// <summary>
        /// Gets the Sensors key.
        /// </summary>
        /// <value>
        /// The Sensors key.
        /// </value>
        public string SensorsKey { get; private set; }

        /// <summary>
        /// Gets the Raid key.
        /// </summary>
        /// <value>
        /// The Raid key.
        /// </value>
        public string RaidKey { get; private set; }

        /// <summary>
        /// Gets the Fan key.
        /// </summary>
        /// <value>
        /// The Fan key.
        /// </value>
        public string FanKey { get; private set; }

        /// <summary>
        /// Gets the SIM Card key.
        /// </summary>
        /// <value>
        /// The SIM Card key.
        /// </value>
        public string SimCardKey { get; private set; }
        #endregion
    }
}
