/*
 * Answers a "Get-BatteryData" request by reading battery statistics from firmware through WMI in
 * the root\wmi namespace and returning them as a JSON list of key/value settings. HandleCommand
 * calls GetBatteryData, which first checks a capability class for a required ID and two flag bits,
 * and only when they are present issues five commands through GetDataByCommand. Each command's raw
 * uint array is split into bytes and decoded by an Analyze method into a result struct, an enum or
 * a string. A matching Get method then turns that result into Setting entries tagged with the same
 * source name. No state is kept between calls: every command runs its own WMI query, and a failed
 * or malformed read adds no settings, except level data, which then adds one setting with a null
 * value.
 */
using DeviceSettingsSystemAddin.PayloadTypes.BatteryDataCollection;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using System;
using System.Collections.Generic;
using System.Management;

namespace DeviceSettingsSystemAddin.ContractHandlers.WMIHandler.Generic
{
    /// <summary>
    /// Every member is static and the class keeps no fields besides constants, so callers need no
    /// instance and separate calls share nothing except the WMI provider itself.
    /// </summary>
    public class BatteryDataCollectionAgent
    {
        /// <summary>
        /// Both the capability class and the method class are looked up in this one namespace.
        /// </summary>
        private const string WmiNamespace = @"root\wmi";
        /// <summary>
        /// Queried by IsBatteryBigDataSupported; each instance is expected to expose uint
        /// properties named IDs and Capability.
        /// </summary>
        private const string BatteryDataCapabilityWmiClass = @"EVRITRA_CAPABILITY_DATA_00";
        /// <summary>
        /// GetDataByCommand invokes the method named by WmiMethodName on the instances of this
        /// class.
        /// </summary>
        private const string BatteryDataWmiClass = @"EVRITRA_OTHER_METHOD";
        private const string WmiMethodName = @"GetDataByCommand";
        /// <summary>
        /// A capability instance only counts when its IDs property equals this value exactly.
        /// </summary>
        private const uint BatteryDataCapabilityID = 0x08010000;
        /// <summary>
        /// Sent as the IDs input parameter on every GetDataByCommand invocation; only the Command
        /// parameter changes between the five reads.
        /// </summary>
        private const uint BatteryDataID = 0x08010002;
        /// <summary>
        /// Command codes sent in the Command input parameter; each Get method repeats its code in
        /// hex beside its signature.
        /// </summary>
        private const uint BatteryConditionCommand = 48;
        private const uint BatteryLevelDataCommand = 62;
        private const uint BatteryLifeTimeDataBlockCommand = 96;
        private const uint BatteryLifeTimeTotalDataBlockCommand = 98;
        private const uint BatteryOvernightCommand = 80;
        /// <summary>
        /// Both masks must be set together in the same Capability value: 0x9 passes, while 0x1 or
        /// 0x8 alone fails.
        /// </summary>
        private const uint BatteryBigDataCapabilityMask = 0x00000001;
        private const uint GetDataByCommandMask = 0x00000008;
        /// <summary>
        /// Expected DataSize values. Each Analyze method rejects a reply whose DataSize is not
        /// exactly equal before it looks at the Data array, whose length is checked separately in
        /// bytes.
        /// </summary>
        private const uint BatteryConditionCommandDataSize = 3;
        private const uint BatteryLevelDataCommandDatasize = 1;
        private const uint BatteryLifeTimeDataBlockCommandDatasize = 8;
        private const uint BatteryLifeTimeTotalDataBlockCommandDatasize = 4;
        private const uint BatteryOvernightCommandDatasize = 1;
        /// <summary>
        /// Written into the Source of every Setting this class produces.
        /// </summary>
        private const string BatteryDataSourceName = "BatteryBigData";

        //BatteryCondition
        private const string Feature_BatteryCondition_HitempTime = "Features.HardwareSettings.BatteryBigData.BatteryCondition.HitempTime";
        /// <summary>
        /// Keys under which the decoded condition values are published; changing a string here
        /// changes the key seen in the JSON payload.
        /// </summary>
        private const string Feature_BatteryCondition_HitempVoltTime = "Features.HardwareSettings.BatteryBigData.BatteryCondition.HitempVoltTime";
        private const string Feature_BatteryCondition_HiVoltTime = "Features.HardwareSettings.BatteryBigData.BatteryCondition.HiVoltTime";
        private const string Feature_BatteryCondition_TotalCharged = "Features.HardwareSettings.BatteryBigData.BatteryCondition.TotalCharged";
        private const string Feature_BatteryCondition_TotalRuntime = "Features.HardwareSettings.BatteryBigData.BatteryCondition.TotalRuntime";
        /// <summary>
        /// Decoded condition reply. When Success is false all counters stay zero and
        /// GetBatteryCondition adds no settings.
        /// </summary>
        public struct BatteryConditionResult
        {
            /// <summary>
            /// Set to true only after every field has been read from a long enough buffer.
            /// </summary>
            public bool Success;
            public ushort Totalcharged;
            public ushort Totalruntime;
            public ushort Hivolttime;
            public ushort Hitemptime;
            public ushort Hitempvolttime;
        }

        //BatteryLevelData
        private const string Feature_BatteryLevelData = "Features.HardwareSettings.BatteryBigData.LevelData";
        public enum BatteryLevelState
        {
            RUNTIME,
            LIFESPAN1_STEP1,
            LIFESPAN1_STEP2,
            LIFESPAN1_STEP3,
            LIFESPAN1_STEP4,
            LIFESPAN1_STEP5,
            LIFESPAN2,
            NONE
        }

        //BatteryLifeTimeDataBlock
        private const string Feature_BatteryLifeTimeDataBlock_Cell_1_max_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_1_max_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Cell_2_max_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_2_max_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Cell_3_max_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_3_max_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Cell_4_max_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_4_max_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Cell_1_min_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_1_min_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Cell_2_min_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_2_min_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Cell_3_min_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_3_min_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Cell_4_min_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Cell_4_min_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Max_avg_dsg_current = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_avg_dsg_current";
        private const string Feature_BatteryLifeTimeDataBlock_Max_avg_dsg_power = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_avg_dsg_power";
        private const string Feature_BatteryLifeTimeDataBlock_Max_charge_current = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_charge_current";
        private const string Feature_BatteryLifeTimeDataBlock_Max_delta_cell_temp = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_delta_cell_temp";
        private const string Feature_BatteryLifeTimeDataBlock_Max_delta_cell_voltage = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_delta_cell_voltage";
        private const string Feature_BatteryLifeTimeDataBlock_Max_discharge_current = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_discharge_current";
        private const string Feature_BatteryLifeTimeDataBlock_Max_temp_cell = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_temp_cell";
        private const string Feature_BatteryLifeTimeDataBlock_Max_temp_fet_mosfet = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_temp_fet_mosfet";
        private const string Feature_BatteryLifeTimeDataBlock_Max_temp_int_sensor = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Max_temp_int_sensor";
        private const string Feature_BatteryLifeTimeDataBlock_Min_temp_cell = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Min_temp_cell";
        private const string Feature_BatteryLifeTimeDataBlock_Min_temp_int_sensor = "Features.HardwareSettings.BatteryBigData.LifeTimeDataBlock.Min_temp_int_sensor";
        /// <summary>
        /// Decoded lifetime block. The three discharge fields hold magnitudes only; the minus sign
        /// is added back as text when the settings are built.
        /// </summary>
        public struct BatteryLifeTimeDataBlockResult
        {
            public bool Success;
            public ushort Cell_1_max_voltage;
            public ushort Cell_1_min_voltage;
            public ushort Cell_2_max_voltage;
            public ushort Cell_2_min_voltage;
            public ushort Cell_3_max_voltage;
            public ushort Cell_3_min_voltage;
            public ushort Cell_4_max_voltage;
            public ushort Cell_4_min_voltage;
            public ushort Max_avg_dsg_current;
            public ushort Max_avg_dsg_power;
            public ushort Max_charge_current;
            public ushort Max_delta_cell_temp;
            public ushort Max_delta_cell_voltage;
            public ushort Max_discharge_current;
            public ushort Max_temp_cell;
            public ushort Max_temp_fet_mosfet;
            public ushort Max_temp_int_sensor;
            public ushort Min_temp_cell;
            public ushort Min_temp_int_sensor;
        }

        //BatteryLifeTimeTotalDataBlock
        private const string Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_ht = "Features.HardwareSettings.BatteryBigData.LifeTimeTotalDataBlock.Time_spent_in_ht";
        private const string Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_lt = "Features.HardwareSettings.BatteryBigData.LifeTimeTotalDataBlock.Time_spent_in_lt";
        private const string Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_ot = "Features.HardwareSettings.BatteryBigData.LifeTimeTotalDataBlock.Time_spent_in_ot";
        private const string Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_rt = "Features.HardwareSettings.BatteryBigData.LifeTimeTotalDataBlock.Time_spent_in_rt";
        private const string Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_sth = "Features.HardwareSettings.BatteryBigData.LifeTimeTotalDataBlock.Time_spent_in_sth";
        private const string Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_stl = "Features.HardwareSettings.BatteryBigData.LifeTimeTotalDataBlock.Time_spent_in_stl";
        private const string Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_ut = "Features.HardwareSettings.BatteryBigData.LifeTimeTotalDataBlock.Time_spent_in_ut";
        /// <summary>
        /// Decoded totals block: seven 16-bit counters taken from bytes 2 through 15 of the reply.
        /// </summary>
        public struct BatteryLifeTimeTotalDataBlockResult
        {
            public bool Success;
            public ushort Time_spent_in_ht;
            public ushort Time_spent_in_lt;
            public ushort Time_spent_in_ot;
            public ushort Time_spent_in_rt;
            public ushort Time_spent_in_sth;
            public ushort Time_spent_in_stl;
            public ushort Time_spent_in_ut;
        }

        //Overnight
        private const string Feature_BatteryOvernightCms = "Features.HardwareSettings.BatteryBigData.OvernightCms";
        /// <summary>
        /// Result of AnalyzeOvernightCms. The numeric values are not what gets published:
        /// GetBatteryOvernightCms writes "1" for ON, "0" for OFF and no setting at all for
        /// NOT_SUPPORT.
        /// </summary>
        public enum BatteryOvernightCms
        {
            ON = 0,
            OFF = 1,
            NOT_SUPPORT = 2
        }

        /// <summary>
        /// Entry point for requests. Any command other than "Get-BatteryData" gets error 404 and an
        /// empty payload; the supported command always returns a final response with ErrorCode 0,
        /// even when no battery data could be read.
        /// </summary>
        public static Response HandleCommand(Request request, Action<Response> reportProgress)
        {
            LogUtil.Logger.Info("BatteryDataCollectionAgent handle command " + request.Command);

            // Starts from a success response so that only the unsupported branch needs to
            // overwrite the error fields.
            Response response = new Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = string.Empty,
                Type = ResponseType.FinalResponse
            };

            // Exact, case-sensitive match: "get-batterydata" would fall through to the 404 branch.
            if (request.Command == "Get-BatteryData")
            {
                // The payload is the JSON form of the merged list, which is empty when the
                // capability check fails or every read fails.
                response.Payload = GetBatteryData().ToJson();
            }
            else
            {
                // Payload keeps its empty default here, so callers should check ErrorCode before
                // parsing it.
                response.ErrorCode = 404;
                response.ErrorDesc = "CommandNotSupported";
            }

            return response;
        }

        /// <summary>
        /// Merges the settings of the five reads into one response. Without the capability bits no
        /// WMI method is invoked at all, and the returned response has nothing added to it.
        /// </summary>
        private static BatteryDataResponse GetBatteryData()
        {
            BatteryDataResponse BatteryDataResponseResult = new BatteryDataResponse();

            // This gate runs first so that unsupported machines never reach GetDataByCommand and
            // its per-command WMI queries.
            if (IsBatteryBigDataSupported())
            {
                // All five reads run before any merging, and their settings are appended in this
                // fixed order: condition, level, lifetime block, lifetime totals, overnight.
                BatteryDataResponse BatteryConditionResult = GetBatteryCondition();
                BatteryDataResponse BatteryLevelData = GetBatteryLevelData();
                BatteryDataResponse BatteryLifeTimeDataBlock = GetBatteryLifeTimeDataBlock();
                BatteryDataResponse BatteryLifeTimeTotalDataBlock = GetBatteryLifeTimeTotalDataBlock();
                BatteryDataResponse BatteryOvernightCms = GetBatteryOvernightCms();

                // The Get methods shown always return a response object, but the null-conditional
                // checks keep one missing list from throwing and losing the others.
                if (BatteryConditionResult?.SettingList != null)
                {
                    BatteryDataResponseResult.SettingList.AddRange(BatteryConditionResult.SettingList);
                }
                if (BatteryLevelData?.SettingList != null)
                {
                    BatteryDataResponseResult.SettingList.AddRange(BatteryLevelData.SettingList);
                }
                if (BatteryLifeTimeDataBlock?.SettingList != null)
                {
                    BatteryDataResponseResult.SettingList.AddRange(BatteryLifeTimeDataBlock.SettingList);
                }
                if (BatteryLifeTimeTotalDataBlock?.SettingList != null)
                {
                    BatteryDataResponseResult.SettingList.AddRange(BatteryLifeTimeTotalDataBlock.SettingList);
                }
                if (BatteryOvernightCms?.SettingList != null)
                {
                    BatteryDataResponseResult.SettingList.AddRange(BatteryOvernightCms.SettingList);
                }
            }
            else
            {
                LogUtil.Logger.Info("Battery Big Data is not supported on this system.");
            }

            return BatteryDataResponseResult;
        }

        /// <summary>
        /// Returns true on the first capability instance that has the expected ID and both mask
        /// bits; returns false when no instance matches, the class has no instances, or any WMI or
        /// cast error occurs.
        /// </summary>
        private static bool IsBatteryBigDataSupported()
        {
            try
            {
                string query = $"SELECT * FROM {BatteryDataCapabilityWmiClass}";
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(WmiNamespace, query))
                using (ManagementObjectCollection results = searcher.Get())
                {
                    // Instances are checked in the order WMI returns them, and the loop stops at
                    // the first match.
                    foreach (ManagementObject obj in results)
                    {
                        using ManagementObject instance = obj;
                        // Unboxing casts: a missing or differently typed property throws here, and
                        // the catch below turns that into false rather than an error.
                        uint batteryCapabilityId = (uint)obj["IDs"];
                        uint capability = (uint)obj["Capability"];

                        // Example: IDs 0x08010000 with Capability 0x0000000B has bit 0x1 and bit
                        // 0x8 set and passes; the same ID with Capability 0x00000009 also passes,
                        // but 0x00000003 lacks bit 0x8 and fails.
                        if (batteryCapabilityId == BatteryDataCapabilityID &&
                            (capability & BatteryBigDataCapabilityMask) == BatteryBigDataCapabilityMask &&
                            (capability & GetDataByCommandMask) == GetDataByCommandMask)
                        {
                            return true;
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // Only the message is logged; the caller sees just "not supported".
                LogUtil.Logger.Error("IsBatteryBigDataSupported Exception " + e.Message);
            }

            return false;
        }

        /// <summary>
        /// Runs one firmware command and returns the reply's DataSize and Data array. The first
        /// instance whose method call returns output parameters decides the result; (0, null) means
        /// no instance, no output, or an exception, and every Analyze method treats that as
        /// invalid.
        /// </summary>
        private static (uint, uint[]) GetDataByCommand(uint command)
        {
            try
            {
                // The class is queried again on every call, so one Get-BatteryData request runs
                // this query once for each of the five commands.
                string query = $"SELECT * FROM {BatteryDataWmiClass}";
                using (ManagementObjectSearcher batteryDataSearcher = new ManagementObjectSearcher(WmiNamespace, query))
                using (ManagementObjectCollection results = batteryDataSearcher.Get())
                {
                    foreach (ManagementObject obj in results)
                    {
                        using ManagementObject instance = obj;
                        using ManagementBaseObject inParams = obj.GetMethodParameters(WmiMethodName);
                        // The ID is the same for every command; only Command selects which block
                        // the firmware returns.
                        inParams["IDs"] = BatteryDataID;
                        inParams["Command"] = command;
                        using ManagementBaseObject outParams = obj.InvokeMethod(WmiMethodName, inParams, null);
                        // When the invocation returns no output object, the loop moves on to the
                        // next instance instead of returning.
                        if (outParams != null)
                        {
                            uint dataSize = 0;
                            // A null DataSize is left at 0, which fails every expected-size check
                            // in the Analyze methods.
                            if (outParams["DataSize"] != null)
                            {
                                dataSize = (uint)outParams["DataSize"];
                            }
                            // Data is passed through as-is and may be null; the Analyze methods
                            // check that as well.
                            uint[] data = (uint[])outParams["Data"];

                            return (dataSize, data);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Invocation errors are logged and reported only through the (0, null) result
                // below.
                LogUtil.Logger.Error("GetDataByCommand Exception " + e.Message);
            }

            return (0, null);
        }

        /// <summary>
        /// Reads command 48 and publishes five condition counters as decimal strings. On invalid
        /// data it logs and returns an empty list rather than zeros.
        /// </summary>
        private static BatteryDataResponse GetBatteryCondition() //Command ID: 0x30 (48)
        {
            (uint dataSize, uint[] data) = GetDataByCommand(BatteryConditionCommand);
            BatteryConditionResult AnalysisResult = AnalyzeBatteryConditionData(dataSize, data);
            BatteryDataResponse BatteryDataResponseResult = new BatteryDataResponse();

            // Success is only true when AnalyzeBatteryConditionData got exactly DataSize 3 and at
            // least 10 bytes.
            if (AnalysisResult.Success)
            {
                // Settings are added in key order (HitempTime, HitempVoltTime, HiVoltTime,
                // TotalCharged, TotalRuntime), not in the byte order they were decoded in.
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryCondition_HitempTime,
                    Value = AnalysisResult.Hitemptime.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryCondition_HitempVoltTime,
                    Value = AnalysisResult.Hitempvolttime.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryCondition_HiVoltTime,
                    Value = AnalysisResult.Hivolttime.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryCondition_TotalCharged,
                    Value = AnalysisResult.Totalcharged.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryCondition_TotalRuntime,
                    Value = AnalysisResult.Totalruntime.ToString(),
                    Source = BatteryDataSourceName
                });
            }
            else
            {
                LogUtil.Logger.Info("GetBatteryCondition - No valid data");
            }

            return BatteryDataResponseResult;
        }

        /// <summary>
        /// Decodes five unsigned 16-bit values from the first 10 bytes of the reply; any later
        /// bytes are ignored.
        /// </summary>
        private static BatteryConditionResult AnalyzeBatteryConditionData(uint dataSize, uint[] data)
        {
            BatteryConditionResult result = new()
            {
                Success = false,
                Hitemptime = 0,
                Hitempvolttime = 0,
                Hivolttime = 0,
                Totalcharged = 0,
                Totalruntime = 0
            };

            // DataSize is checked against 3 exactly, so a longer or shorter reported size is
            // rejected even if the Data array would be long enough.
            if (dataSize != BatteryConditionCommandDataSize || data == null)
            {
                return result;
            }

            // Flattens the uint array into bytes in host memory order; on a little-endian host
            // bytes[0] is the lowest byte of data[0] and bytes[4] the lowest byte of data[1].
            byte[] bytes = new byte[data.Length * sizeof(uint)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);

            // Needed because Data's length is not tied to DataSize: a 2-element array gives only 8
            // bytes and would overrun the reads below.
            if (bytes.Length < 10)
            {
                return result;
            }

            // Each pair is low byte first. Example: bytes[0] = 0x34 and bytes[1] = 0x12 give
            // 0x1234, so Totalcharged becomes 4660.
            result.Totalcharged = (ushort)((bytes[1] << 8) | bytes[0]);
            result.Totalruntime = (ushort)((bytes[3] << 8) | bytes[2]);
            result.Hivolttime = (ushort)((bytes[5] << 8) | bytes[4]);
            result.Hitemptime = (ushort)((bytes[7] << 8) | bytes[6]);
            result.Hitempvolttime = (ushort)((bytes[9] << 8) | bytes[8]);
            result.Success = true;

            return result;
        }

        /// <summary>
        /// Reads command 62 and always returns exactly one setting under the level-data key; its
        /// Value is null when the reply is invalid.
        /// </summary>
        private static BatteryDataResponse GetBatteryLevelData() //0x3E (62)
        {
            (uint dataSize, uint[] data) = GetDataByCommand(BatteryLevelDataCommand);
            // A null string here is not filtered out, unlike the struct-based reads, which add
            // nothing on failure.
            string resultStr = AnalyzeBatteryLevelData(dataSize, data);

            return new BatteryDataResponse()
            {
                SettingList = {
                    new Setting
                    {
                        Key = Feature_BatteryLevelData,
                        Value = resultStr,
                        Source = BatteryDataSourceName
                    }
                }
            };
        }

        /// <summary>
        /// Returns bits 8 to 11 of the first data word as a four-character binary string, or null
        /// when DataSize is not exactly 1 or Data is null.
        /// </summary>
        private static string AnalyzeBatteryLevelData(uint dataSize, uint[] data)
        {
            string result = null;

            if (dataSize != BatteryLevelDataCommandDatasize || data == null)
            {
                return result;
            }

            // The cast binds to the shift result before the mask is applied. Example: data[0] =
            // 0x00000A37 shifts to 0x0A, masks to 10 and prints as "1010"; data[0] = 0x00000100
            // gives 1, padded to "0001".
            result = Convert.ToString((int)(data[0] >> 8) & 0x0F, 2).PadLeft(4, '0');

            return result;
        }

        /// <summary>
        /// Reads command 96 and publishes nineteen lifetime values as decimal strings, in a key
        /// order that differs from the byte layout. On invalid data it logs and returns an empty
        /// list.
        /// </summary>
        private static BatteryDataResponse GetBatteryLifeTimeDataBlock() //0x60 (96)
        {

            (uint dataSize, uint[] data) = GetDataByCommand(BatteryLifeTimeDataBlockCommand);
            BatteryLifeTimeDataBlockResult AnalysisResult = AnalyzeLifeTimeDataBlock(dataSize, data);
            BatteryDataResponse BatteryDataResponseResult = new BatteryDataResponse();

            // Success requires DataSize exactly 8 and at least 32 bytes in the Data array.
            if (AnalysisResult.Success)
            {
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_1_max_voltage,
                    Value = AnalysisResult.Cell_1_max_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_2_max_voltage,
                    Value = AnalysisResult.Cell_2_max_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_3_max_voltage,
                    Value = AnalysisResult.Cell_3_max_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_4_max_voltage,
                    Value = AnalysisResult.Cell_4_max_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_1_min_voltage,
                    Value = AnalysisResult.Cell_1_min_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_2_min_voltage,
                    Value = AnalysisResult.Cell_2_min_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_3_min_voltage,
                    Value = AnalysisResult.Cell_3_min_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Cell_4_min_voltage,
                    Value = AnalysisResult.Cell_4_min_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                // The three discharge values are stored as magnitudes, so a minus sign is added as
                // text here; a stored 200 is published as "-200", and a stored 0 as "-0".
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_avg_dsg_current,
                    Value = "-" + AnalysisResult.Max_avg_dsg_current.ToString(),
                    Source = BatteryDataSourceName
                });
                // Same sign handling as the average discharge current: the raw value was signed
                // and has been reduced to its absolute value.
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_avg_dsg_power,
                    Value = "-" + AnalysisResult.Max_avg_dsg_power.ToString(),
                    Source = BatteryDataSourceName
                });
                // Charge current was read as an unsigned value and is published without any sign.
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_charge_current,
                    Value = AnalysisResult.Max_charge_current.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_delta_cell_temp,
                    Value = AnalysisResult.Max_delta_cell_temp.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_delta_cell_voltage,
                    Value = AnalysisResult.Max_delta_cell_voltage.ToString(),
                    Source = BatteryDataSourceName
                });
                // Third and last of the values published with a leading minus sign.
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_discharge_current,
                    Value = "-" + AnalysisResult.Max_discharge_current.ToString(),
                    Source = BatteryDataSourceName
                });
                // The temperature fields below each came from a single byte, so their published
                // values are always in the range 0 to 255.
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_temp_cell,
                    Value = AnalysisResult.Max_temp_cell.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_temp_fet_mosfet,
                    Value = AnalysisResult.Max_temp_fet_mosfet.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Max_temp_int_sensor,
                    Value = AnalysisResult.Max_temp_int_sensor.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Min_temp_cell,
                    Value = AnalysisResult.Min_temp_cell.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeDataBlock_Min_temp_int_sensor,
                    Value = AnalysisResult.Min_temp_int_sensor.ToString(),
                    Source = BatteryDataSourceName
                });
            }
            else
            {
                LogUtil.Logger.Info("GetBatteryLifeTimeDataBlock - No valid data");
            }

            return BatteryDataResponseResult;
        }

        /// <summary>
        /// Interprets two bytes, low byte first, as a signed 16-bit value. Example: low 0x38 and
        /// high 0xFF give 0xFF38; bit 15 is set, so ~0xFF38 &amp; 0xFFFF = 0x00C7 = 199 and the
        /// result is -(199 + 1) = -200.
        /// </summary>
        private static int ConvertTwosComplementBytesToInt(byte low, byte high)
        {
            int value = (high << 8) | low;

            // Values with bit 15 clear, 0x0000 to 0x7FFF, are returned unchanged as 0 to 32767.
            if ((value & 0x8000) != 0)
            {
                // The mask is needed because ~ on an int also sets the upper 16 bits; without it
                // the negated value would be far outside the 16-bit range.
                value = ~value & 0xFFFF;
                value = -(value + 1);
            }
            return value;
        }
        
        /// <summary>
        /// Decodes the 32-byte lifetime block into the result struct. All fields stay zero and
        /// Success stays false unless DataSize is exactly 8 and the Data array supplies at least 32
        /// bytes.
        /// </summary>
        private static BatteryLifeTimeDataBlockResult AnalyzeLifeTimeDataBlock(uint dataSize, uint[] data)
        {
            BatteryLifeTimeDataBlockResult result = new BatteryLifeTimeDataBlockResult()
            {
                Success = false,
                Cell_1_max_voltage = 0,
                Cell_1_min_voltage = 0,
                Cell_2_max_voltage = 0,
                Cell_2_min_voltage = 0,
                Cell_3_max_voltage = 0,
                Cell_3_min_voltage = 0,
                Cell_4_max_voltage = 0,
                Cell_4_min_voltage = 0,
                Max_avg_dsg_current = 0,
                Max_avg_dsg_power = 0,
                Max_charge_current = 0,
                Max_delta_cell_temp = 0,
                Max_delta_cell_voltage = 0,
                Max_discharge_current = 0,
                Max_temp_cell = 0,
                Max_temp_fet_mosfet = 0,
                Max_temp_int_sensor = 0,
                Min_temp_cell = 0,
                Min_temp_int_sensor = 0
            };

            // The size check runs before the array is touched, so a null or mis-sized reply never
            // reaches BlockCopy.
            if (dataSize != BatteryLifeTimeDataBlockCommandDatasize || data == null)
            {
                return result;
            }

            byte[] bytes = new byte[data.Length * sizeof(uint)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);

            // Data holding fewer than 8 elements yields fewer than 32 bytes and is rejected here,
            // because the reads below go up to bytes[31].
            if(bytes.Length < 32)
            {
                return result;
            }

            // Bytes 0 to 7 hold the four cell maximum voltages and bytes 8 to 15 the four
            // minimums, each as an unsigned 16-bit value, low byte first.
            result.Cell_1_max_voltage = (ushort)((bytes[1] << 8) | bytes[0]);
            result.Cell_2_max_voltage = (ushort)((bytes[3] << 8) | bytes[2]);
            result.Cell_3_max_voltage = (ushort)((bytes[5] << 8) | bytes[4]);
            result.Cell_4_max_voltage = (ushort)((bytes[7] << 8) | bytes[6]);
            result.Cell_1_min_voltage = (ushort)((bytes[9] << 8) | bytes[8]);
            result.Cell_2_min_voltage = (ushort)((bytes[11] << 8) | bytes[10]);
            result.Cell_3_min_voltage = (ushort)((bytes[13] << 8) | bytes[12]);
            result.Cell_4_min_voltage = (ushort)((bytes[15] << 8) | bytes[14]);
            // Bytes 16 to 19 hold delta voltage and charge current, both read as unsigned values.
            result.Max_delta_cell_voltage = (ushort)((bytes[17] << 8) | bytes[16]);
            result.Max_charge_current = (ushort)((bytes[19] << 8) | bytes[18]);
            // Bytes 20 to 25 hold three signed values. Math.Abs of the most negative input,
            // -32768, is 32768, which still fits in a ushort, so the cast cannot wrap.
            int max_discharge_current = ConvertTwosComplementBytesToInt(bytes[20], bytes[21]);
            result.Max_discharge_current = (ushort)Math.Abs(max_discharge_current);
            int max_avg_dsg_current = ConvertTwosComplementBytesToInt(bytes[22], bytes[23]);
            result.Max_avg_dsg_current = (ushort)Math.Abs(max_avg_dsg_current);
            int max_avg_dsg_power = ConvertTwosComplementBytesToInt(bytes[24], bytes[25]);
            result.Max_avg_dsg_power = (ushort)Math.Abs(max_avg_dsg_power);
            // Bytes 26 to 31 are single-byte values widened directly into the ushort fields, with
            // no sign conversion.
            result.Max_temp_cell = bytes[26];
            result.Min_temp_cell = bytes[27];
            result.Max_delta_cell_temp = bytes[28];
            result.Max_temp_int_sensor = bytes[29];
            result.Min_temp_int_sensor = bytes[30];
            result.Max_temp_fet_mosfet = bytes[31];
            result.Success = true;

            return result;
        }

        /// <summary>
        /// Reads command 98 and publishes seven lifetime counters in alphabetical key order. On
        /// invalid data it logs and returns an empty list.
        /// </summary>
        private static BatteryDataResponse GetBatteryLifeTimeTotalDataBlock() //0x62 (98)
        {
            (uint dataSize, uint[] data) = GetDataByCommand(BatteryLifeTimeTotalDataBlockCommand);
            BatteryLifeTimeTotalDataBlockResult AnalysisResult = AnalyzeLifeTimeTotalDataBlock(dataSize, data);
            BatteryDataResponse BatteryDataResponseResult = new BatteryDataResponse();

            // Success requires DataSize exactly 4 and at least 16 bytes in the Data array.
            if (AnalysisResult.Success)
            {
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_ht,
                    Value = AnalysisResult.Time_spent_in_ht.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_lt,
                    Value = AnalysisResult.Time_spent_in_lt.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_ot,
                    Value = AnalysisResult.Time_spent_in_ot.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_rt,
                    Value = AnalysisResult.Time_spent_in_rt.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_sth,
                    Value = AnalysisResult.Time_spent_in_sth.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_stl,
                    Value = AnalysisResult.Time_spent_in_stl.ToString(),
                    Source = BatteryDataSourceName
                });
                BatteryDataResponseResult.SettingList.Add(new Setting
                {
                    Key = Feature_BatteryLifeTimeTotalDataBlock_Time_spent_in_ut,
                    Value = AnalysisResult.Time_spent_in_ut.ToString(),
                    Source = BatteryDataSourceName
                });
            }
            else
            {
                LogUtil.Logger.Info("GetBatteryLifeTimeTotalDataBlock - No valid data");
            }

            return BatteryDataResponseResult;
        }

        /// <summary>
        /// Decodes seven unsigned 16-bit counters from bytes 2 through 15. Bytes 0 and 1 are never
        /// read, so the first counter comes from the second half of data[0].
        /// </summary>
        private static BatteryLifeTimeTotalDataBlockResult AnalyzeLifeTimeTotalDataBlock(uint dataSize, uint[] data)
        {
            BatteryLifeTimeTotalDataBlockResult result = new BatteryLifeTimeTotalDataBlockResult()
            {
                Success = false,
                Time_spent_in_ht = 0,
                Time_spent_in_lt = 0,
                Time_spent_in_ot = 0,
                Time_spent_in_rt = 0,
                Time_spent_in_sth = 0,
                Time_spent_in_stl = 0,
                Time_spent_in_ut = 0
            };

            if (dataSize != BatteryLifeTimeTotalDataBlockCommandDatasize || data == null)
            {
                return result;
            }

            byte[] bytes = new byte[data.Length * sizeof(uint)];
            Buffer.BlockCopy(data, 0, bytes, 0, bytes.Length);

            // Data with fewer than 4 elements gives fewer than 16 bytes and is rejected, because
            // the last read uses bytes[15].
            if (bytes.Length < 16)
            {
                return result;
            }

            // The byte layout runs ut, lt, stl, rt, sth, ht, ot, which differs from both the
            // struct order and the order in which settings are added. Example: bytes[2] = 0x10 and
            // bytes[3] = 0x00 give Time_spent_in_ut = 16.
            result.Time_spent_in_ut = (ushort)((bytes[3] << 8) | bytes[2]);
            result.Time_spent_in_lt = (ushort)((bytes[5] << 8) | bytes[4]);
            result.Time_spent_in_stl = (ushort)((bytes[7] << 8) | bytes[6]);
            result.Time_spent_in_rt = (ushort)((bytes[9] << 8) | bytes[8]);
            result.Time_spent_in_sth = (ushort)((bytes[11] << 8) | bytes[10]);
            result.Time_spent_in_ht = (ushort)((bytes[13] << 8) | bytes[12]);
            result.Time_spent_in_ot = (ushort)((bytes[15] << 8) | bytes[14]);
            result.Success = true;

            return result;
        }

        /// <summary>
        /// Reads command 80 and publishes at most one setting: "1" when bit 1 of the reply is set,
        /// "0" when it is clear. An invalid reply only produces a log line.
        /// </summary>
        private static BatteryDataResponse GetBatteryOvernightCms() //0x50 (80)
        {
            (uint dataSize, uint[] data) = GetDataByCommand(BatteryOvernightCommand);
            BatteryOvernightCms AnalysisResult = AnalyzeOvernightCms(dataSize, data);
            BatteryDataResponse BatteryDataResponseResult = new BatteryDataResponse();

            // The published text is the reverse of the enum's numeric values (ON is 0, OFF is 1),
            // so the enum value must not be written out directly.
            if(AnalysisResult == BatteryOvernightCms.ON)
            {
                LogUtil.Logger.Info("GetBatteryOvernightCms - Support Overnight - 1");
                BatteryDataResponseResult.SettingList.Add(
                    new Setting
                    {
                        Key = Feature_BatteryOvernightCms,
                        Value = "1",
                        Source = BatteryDataSourceName
                    }
                );
            }
            else if (AnalysisResult == BatteryOvernightCms.OFF)
            {
                LogUtil.Logger.Info("GetBatteryOvernightCms - Support Overnight - 0");
                BatteryDataResponseResult.SettingList.Add(
                    new Setting
                    {
                        Key = Feature_BatteryOvernightCms,
                        Value = "0",
                        Source = BatteryDataSourceName
                    }
                );
            }
            else if (AnalysisResult == BatteryOvernightCms.NOT_SUPPORT)
            {
                // No setting is added here, so the overnight key is absent from the payload rather
                // than present with an empty value.
                LogUtil.Logger.Info("GetBatteryOvernightCms - Support Overnight - Not Support");
            }

            return BatteryDataResponseResult;
        }

        /// <summary>
        /// Classifies the first data word by bit 1 alone. Any reply that is not exactly DataSize 1
        /// with a non-empty Data array counts as NOT_SUPPORT.
        /// </summary>
        private static BatteryOvernightCms AnalyzeOvernightCms(uint dataSize, uint[] data)
        {
            // The length check keeps an empty Data array from throwing on data[0] below.
            if (dataSize != BatteryOvernightCommandDatasize || data == null || data.Length < 1)
            {
                return BatteryOvernightCms.NOT_SUPPORT;
            }

            //Bit1 is ON or OFF
            if ((data[0] & 0x00000002) == 0x00000002)
            {
                // Example: data[0] = 0x3 or 0x2 has bit 1 set and returns ON; data[0] = 0x1 or 0x0
                // falls through to OFF. All other bits are ignored.
                return BatteryOvernightCms.ON;
            }

            return BatteryOvernightCms.OFF;
        }
    }
}
