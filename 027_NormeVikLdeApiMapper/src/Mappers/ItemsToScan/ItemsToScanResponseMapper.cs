/*
 * Converts diagnostics data from the LDE API models into the scan-catalogue shape that
 * `ItemsToScanResponse` carries, and turns requested module names into prefixed scan item strings.
 * The two response builders walk each module's devices through `DeviceToGroup`. That method fans
 * out to the info, test and tool converters, and it uses `HideModuleInfoSummary` as a filter on
 * the metadata. The only instance state is the token mapper, which every converter uses to rewrite
 * keys, values and test names. Every public and private step logs a Start/End pair and traces its
 * input and output as JSON.
 */
using System.Collections.Generic;
using System.Linq;
using NormeVik.Core.Constants;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Factories;
using NormeVik.Core.Modules;
using NormeVik.Core.Modules.Util;
using Evritra.LdeApi.Core.Models;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using CategoryInformation = NormeVik.Core.DataTypes.CategoryInformation;
using Device = Evritra.LdeApi.Core.Models.Device;
using InfoResources = Evritra.LdeApi.Core.Models.InfoResources;
using Module = Evritra.LdeApi.Core.Models.Module;
using Test = Evritra.LdeApi.Core.Models.Test;
using Tool = Evritra.LdeApi.Core.Models.Tool;

namespace NormeVik.LdeApi.Mapper.Mappers.ItemsToScan
{
    public class ItemsToScanResponseMapper
    {
        #region PrivateAttributes

        /// <summary>
        /// Created once in the constructor and shared by the info and test converters to rewrite
        /// raw tokens through `UnexpectedTokenToExpectedToken`.
        /// </summary>
        private readonly TokenMapper _tokenMapper;

        private const char WHITE_SPACE                               = ' ';
        private const string DEFAULT_VERSION                         = "Version";
        private const string DEFAULT_IMAGE_DATA                      = "TDB";
        /// <summary>
        /// Info key that both sets the running index in `InfoResourcesToInfoSummary` and is always
        /// dropped from the metadata by `HideModuleInfoSummary`; comparisons are ordinal and
        /// case-sensitive.
        /// </summary>
        private const string INDEX                                   = "INDEX";
        /// <summary>
        /// Group ids for tests: "1" when `IsQuickTest` is set, "2" otherwise; the chosen value
        /// lands both in `GroupID` and inside the generated test id.
        /// </summary>
        private const string QUICK_TEST                              = "1";
        private const string EXTENDED_TEST                           = "2";
        /// <summary>
        /// Together with the tool id below, selects which modules and devices the bad-sector
        /// recovery response keeps.
        /// </summary>
        private const string STORAGE_MODULE_ID                       = "1";
        private const string TOOL_RECOVER_BAD_SECTOR_ID              = "50";
        private const string BLUETOOTH_MODULE                        = "BLUETOOTH";
        private const string BLUETOOTH_SCAN_TEST                     = "SCAN_TEST";
        private const string WIRED_ETHERNET_MODULE                   = "WIRED_ETHERNET";
        private const string WIRED_ETHERNET_LINK_TEST                = "LINK_TEST";
        private const string WIRED_ETHERNET_INTERNET_CONNECTION_TEST = "INTERNET_CONNECTION_TEST";
        private const string SIM_CARD_MODULE                         = "SIM_CARD";
        private const string SIM_CARD_NETWORK_SCAN_TEST              = "NETWORK_SCAN_TEST";
        private const string SIM_CARD_RADIO_ENABLED_TEST             = "RADIO_ENABLED_TEST";
        private const string SIM_CARD_SIGNAL_STRENGTH_TEST           = "SIGNAL_STRENGTH_TEST";
        /// <summary>
        /// Placeholders are {0} stripped test name, {1} module id, {2} group id, {3} test id, {4}
        /// short name; e.g. "SMART", "1", "2", "7", "S" gives "TEST_SMART:::1.2.7:::S:::1".
        /// </summary>
        private const string TEST_ID_TEMPLATE                        = "TEST_{0}:::{1}.{2}.{3}:::{4}:::1";

        /// <summary>
        /// Keyed by module name. Any test whose full name is listed under its module is reported as
        /// attended even when the test itself says otherwise. Both the key and the name lookups are
        /// exact, case-sensitive string matches.
        /// </summary>
        private static readonly Dictionary<string, string[]> UNATTENDED_TO_ATTENDED_TESTS = new Dictionary<string, string[]>
        {
            { BLUETOOTH_MODULE, new[] { BLUETOOTH_SCAN_TEST } },
            { WIRED_ETHERNET_MODULE, new[] { WIRED_ETHERNET_LINK_TEST, WIRED_ETHERNET_INTERNET_CONNECTION_TEST } },
            {
                SIM_CARD_MODULE,
                new[]
                    { SIM_CARD_NETWORK_SCAN_TEST, SIM_CARD_RADIO_ENABLED_TEST, SIM_CARD_SIGNAL_STRENGTH_TEST }
            }
        };

        private static readonly HashSet<string> _ldeModules = new HashSet<string>()
        {
            ModuleInformation.AudioControllerId,
            ModuleInformation.BatteryId,
            ModuleInformation.CpuId,
            ModuleInformation.FanId,
            ModuleInformation.MemoryId,
            ModuleInformation.MotherboardId,
            ModuleInformation.RaidId,
            ModuleInformation.StorageId,
            ModuleInformation.VideoCardId,
        };
        #endregion PrivateAttributes

        #region Constructors

        public ItemsToScanResponseMapper()
        {
            _tokenMapper = new TokenMapper();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Unwraps the request's module list and delegates to the list overload. The request itself
        /// must not be null. A null `Modules` gives a null result, because the overload returns
        /// null for a null list.
        /// </summary>
        public string[] ItemsToScanRequestToStringArray(ItemsToScanRequest request)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(ItemsToScanRequestToStringArray));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"request:{JsonConvert.SerializeObject(request)}",
                recentMethodName: nameof(ItemsToScanRequestToStringArray));
            string[] itemsToScanRequestToStringArray = ItemsToScanRequestToStringArray(request.Modules?.ToList());
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(ItemsToScanRequestToStringArray));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"itemsToScanRequestToStringArray:{JsonConvert.SerializeObject(itemsToScanRequestToStringArray)}",
                recentMethodName: nameof(ItemsToScanRequestToStringArray));
            return itemsToScanRequestToStringArray;
        }

        public string[] ItemsToScanRequestToStringArray(List<string> request)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(ItemsToScanRequestToStringArray));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"request:{JsonConvert.SerializeObject(request)}",
                recentMethodName: nameof(ItemsToScanRequestToStringArray));
            // Prefixes each name with `LDAR_MODULE_TEMPLATE`, replacing the CPU id with the
            // processor id first. Order and duplicates are kept, an empty list gives an empty
            // array, and a null list gives null.
            string[] itemsToScanRequestToStringArray = request?.Select(
                    module => MapperConstants.LDAR_MODULE_TEMPLATE + 
                    (module == ModuleInformation.CpuId ? ModuleInformation.ProcessorId : module)
                    )
                .ToArray();
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(ItemsToScanRequestToStringArray));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"itemsToScanRequestToStringArray:{JsonConvert.SerializeObject(itemsToScanRequestToStringArray)}",
                recentMethodName: nameof(ItemsToScanRequestToStringArray));
            return itemsToScanRequestToStringArray;
        }

        /// <summary>
        /// Builds one contract-name pair and one category entry per input module, in input order,
        /// so index i of both lists refers to the same module. A null list returns an empty
        /// response.
        /// </summary>
        public ItemsToScanResponse ModuleToItemsToScanResponse(List<Module> modules)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(ModuleToItemsToScanResponse));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"modules:{JsonConvert.SerializeObject(modules)}",
                recentMethodName: nameof(ModuleToItemsToScanResponse));
            if (modules == null)
            {
                LoggerFactory.Info<ItemsToScanResponseMapper>(
                    message: "Trying to convert an empty modules object, skipping", 
                    recentMethodName: nameof(ModuleToItemsToScanResponse));
                return new ItemsToScanResponse();
            }

            // Lookup of module handlers by upper-cased module id, rebuilt on every call. The
            // lookup below uses `module.Name` unchanged, so only names already matching the
            // upper-cased id find a handler.
            var baseModules = new Dictionary<string, BaseModule>
            {
                { ModuleInformation.AudioControllerId.ToUpperInvariant(), new AudioControllerModule() },
                { ModuleInformation.BatteryId.ToUpperInvariant(), new BatteryModule() },
                { ModuleInformation.BluetoothId.ToUpperInvariant(), new BluetoothModule() },
                { ModuleInformation.CpuId.ToUpperInvariant(), new CPUModule() },
                { ModuleInformation.DisplayId.ToUpperInvariant(), new DisplayModule() },
                { ModuleInformation.DisplayInterfaceId.ToUpperInvariant(), new DisplayInterfaceModule() },
                { ModuleInformation.FanId.ToUpperInvariant(), new FanModule() },
                { ModuleInformation.SimCardId.ToUpperInvariant(), new SimCardModule() },
                { ModuleInformation.MemoryId.ToUpperInvariant(), new MemoryModule() },
                { ModuleInformation.MotherboardId.ToUpperInvariant(), new MotherboardModule() },
                { ModuleInformation.RaidId.ToUpperInvariant(), new RaidModule() },
                { ModuleInformation.SensorsId.ToUpperInvariant(), new SensorsModule() },
                { ModuleInformation.StorageId.ToUpperInvariant(), new StorageModule() },
                { ModuleInformation.VideoCardId.ToUpperInvariant(), new VideoCardModule() },
                { ModuleInformation.WiredEthernetId.ToUpperInvariant(), new WiredEthernetModule() },
                { ModuleInformation.WirelessId.ToUpperInvariant(), new WirelessModule() }
            };

            // Seeds with a fresh response and calls `Add` directly on its two lists, so a new
            // `ItemsToScanResponse` must create both lists itself.
            var itemsToScanResponse = modules.Aggregate(
                new ItemsToScanResponse(), (response, module) =>
                {
                    // `module.Name` must not be null, since dictionary lookups throw on a null
                    // key. An unknown name leaves `baseModule` null, and the entries below are
                    // then still added with null id, contract name and category name.
                    baseModules.TryGetValue(module.Name, out BaseModule baseModule);
                    response.MapContractName.Add(new KeyValuePair {
                        Key = baseModule?.ModuleId,
                        Value = baseModule?.ContractName
                    });
                    // Only this builder copies the module's loading status and error message; the
                    // bad-sector builder leaves them unset. A module with null `Devices` gets null
                    // `Groups`.
                    response.CategoryInformation.Add(
                        new CategoryInformation
                        {
                            Name = baseModule?.ModuleName,
                            Id = baseModule?.ModuleId,
                            Description = null,
                            Version = DEFAULT_VERSION,
                            ImageData = DEFAULT_IMAGE_DATA,
                            Module = null,
                            LoadingStatus = module.LoadingStatus,
                            LoadingErrorMessage = module.LoadingErrorMessage,
                            Groups = module.Devices?.Select(
                                    device => DeviceToGroup(device, module.Id, module.Name))
                                .ToList()
                        });
                    return response;
                });
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(ModuleToItemsToScanResponse));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"itemsToScanResponse:{JsonConvert.SerializeObject(itemsToScanResponse)}",
                recentMethodName: nameof(ModuleToItemsToScanResponse));
            return itemsToScanResponse;
        }

        /// <summary>
        /// Same output shape as `ModuleToItemsToScanResponse`, but limited to storage modules and
        /// devices that offer the bad-sector recovery tool. Every entry is labelled with the
        /// storage handler's id, name and contract name, whatever the module's own name is.
        /// </summary>
        public ItemsToScanResponse RecoverBadSectorsModuleToItemsToScanResponse(List<Module> modules)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(RecoverBadSectorsModuleToItemsToScanResponse));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"modules:{JsonConvert.SerializeObject(modules)}",
                recentMethodName: nameof(RecoverBadSectorsModuleToItemsToScanResponse));
            if (modules == null)
            {
                LoggerFactory.Info<ItemsToScanResponseMapper>(
                    message: "Trying to convert an empty modules object, skipping",
                    recentMethodName: nameof(RecoverBadSectorsModuleToItemsToScanResponse));
                LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(RecoverBadSectorsModuleToItemsToScanResponse));
                return new ItemsToScanResponse();
            }
            // Supplies the fixed labels for every entry; the input module's name plays no part in
            // the labels here.
            var moduleTokens = new StorageModule();
            // The null case is already handled above, so the extractor always receives a list here
            // and returns one.
            List<Module> extractedModules = ExtractModuleCapableOfRecoverBadSectors(modules.ToList());
            // Both lists are projected from the same extracted list, so they stay index-aligned
            // one-to-one. A module whose devices all lacked the tool still yields a category with
            // an empty `Groups` list.
            var recoverBadSectorsModuleToItemsToScanResponse = new ItemsToScanResponse
            {
                MapContractName = extractedModules.Select(module => new KeyValuePair() {
                    Key = moduleTokens?.ModuleId,
                    Value = moduleTokens?.ContractName
                }).ToList(),
                CategoryInformation = extractedModules.Select(
                    module => new CategoryInformation
                    {
                        Name = moduleTokens?.ModuleName,
                        Id = moduleTokens?.ModuleId,
                        Description = null,
                        Version = DEFAULT_VERSION,
                        ImageData = DEFAULT_IMAGE_DATA,
                        Module = null,
                        Groups = module.Devices?.Select(device => DeviceToGroup(device, module.Id, module.Name)).ToList()
                    }).ToList()
            };
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(RecoverBadSectorsModuleToItemsToScanResponse));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"itemsToScanResponse:{JsonConvert.SerializeObject(recoverBadSectorsModuleToItemsToScanResponse)}",
                recentMethodName: nameof(RecoverBadSectorsModuleToItemsToScanResponse));
            return recoverBadSectorsModuleToItemsToScanResponse;
        }

        /// <summary>
        /// Returns new `Module` objects rather than filtering the originals in place, so the
        /// caller's device lists are left untouched. Null input returns null.
        /// </summary>
        private List<Module> ExtractModuleCapableOfRecoverBadSectors(List<Module> modules)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(ExtractModuleCapableOfRecoverBadSectors));
            if (modules == null)
            {
                LoggerFactory.Info<ItemsToScanResponseMapper>(
                    message: "Trying to convert an empty modules object, skipping",
                    recentMethodName: nameof(ExtractModuleCapableOfRecoverBadSectors));
                LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(ExtractModuleCapableOfRecoverBadSectors));
                return null;
            }
            
            // Joins the modules with their `ToString` results, so the log text depends on how
            // `Module` formats itself.
            LoggerFactory.Info<ItemsToScanResponseMapper>(
                message: $"modules: {string.Join(",", modules)}", 
                recentMethodName: nameof(ExtractModuleCapableOfRecoverBadSectors));

            /*
             * Extracting recover damaged sectors capable device installed in recoverBadSectors(module).
             * Since tools can be executed only by Storage-based devices
             */
            var extractedModule = modules.Where(
                    module => module.Id == STORAGE_MODULE_ID && module.Devices?.Any() == true
                ).Select(
                    (module) => new Module(
                        module.Id,
                        module.Name,
                        module.Devices
                            .Where(
                                device => device?.Tools?
                                    .Any(tool => tool.Id == TOOL_RECOVER_BAD_SECTOR_ID) == true
                            ).ToList())
                ).ToList();

            LoggerFactory.Info<ItemsToScanResponseMapper>(
                message: $"extractedModule: {string.Join(",", extractedModule)}",
                recentMethodName: nameof(ExtractModuleCapableOfRecoverBadSectors));
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(ExtractModuleCapableOfRecoverBadSectors));

            return extractedModule;
        }

        /// <summary>
        /// Produces one group per device. `moduleId` feeds the generated test ids, and `moduleName`
        /// feeds both the attended-test lookup and the metadata filter. A null device yields an
        /// empty group.
        /// </summary>
        private Group DeviceToGroup(Device device, string moduleId, string moduleName)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(DeviceToGroup));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"device:{JsonConvert.SerializeObject(device)}, moduleId:{moduleId}",
                recentMethodName: nameof(DeviceToGroup));
            if (device == null)
            {
                LogUtil.Logger.Info("Trying to convert an empty device object, skipping");
                return new Group();
            }

            // Shared by reference across all info and resource entries of this device. Entries
            // before the first INDEX entry get an empty index, and later ones inherit the last
            // INDEX value. With Infos [A, INDEX=2, B], A gets "", the INDEX entry gets "2" and B
            // gets "2". `ToList` runs the projection in order, which this carry-forward depends
            // on.
            string index = string.Empty;
            var deviceToGroup = new Group
            {
                Udi = device.Infos?.Where(info => info.Key.Equals(MapperConstants.UDI)).Select(
                        info => info.Value
                    )
                    .FirstOrDefault(),
                Name = device.Name,
                Id = device.Id,
                MetaInformation = device.Infos?.Concat(device.Resources).Select(
                        info => InfoResourcesToInfoSummary(info, ref index)).Where(
                        info => HideModuleInfoSummary(info, moduleName)
                    )
                    .ToList(),
                Tests = device.Tests?.Select(
                        test => TestToTestInformationSummary(test, moduleId, moduleName)
                    )
                    .ToList(),
                Tools = device.Tools?.Select(tool => ToolToToolInformationSummary(tool)).ToList()
            };
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(DeviceToGroup));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"DeviceToGroup:{JsonConvert.SerializeObject(deviceToGroup)}",
                recentMethodName: nameof(DeviceToGroup));
            return deviceToGroup;
        }

        /// <summary>
        /// Converts one info or resource pair and advances the caller's running index when it meets
        /// the INDEX key. A null entry yields an empty summary.
        /// </summary>
        private InfoSummary InfoResourcesToInfoSummary(InfoResources info, ref string index)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(InfoResourcesToInfoSummary));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"InfoResourcesToInfoSummary:{JsonConvert.SerializeObject(info)}, index:{index}",
                recentMethodName: nameof(InfoResourcesToInfoSummary));
            if (info == null)
            {
                LogUtil.Logger.Info("Trying to convert an empty info object, skipping");
                return new InfoSummary();
            }

            // The index is updated before the summary is built, so the INDEX entry carries its own
            // new value.
            if (info.Key.Equals(INDEX))
            {
                index = info.Value;
            }

            // The name and value go through the token mapper. The value is trimmed of space
            // characters only, not tabs or newlines, and must not be null since `Trim` is called
            // on it.
            var infoResourcesToInfoSummary = new InfoSummary
            {
                Index = index,
                Name = _tokenMapper.UnexpectedTokenToExpectedToken(info.Key),
                Value = _tokenMapper.UnexpectedTokenToExpectedToken(
                    info.Value.Trim(WHITE_SPACE))
            };
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(InfoResourcesToInfoSummary));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"InfoResourcesToInfoSummary:{JsonConvert.SerializeObject(infoResourcesToInfoSummary)}",
                recentMethodName: nameof(InfoResourcesToInfoSummary));
            return infoResourcesToInfoSummary;
        }

        /// <summary>
        /// Maps one test into a summary whose id encodes the test name, module, group, test id and
        /// short name. A null test yields an empty summary.
        /// </summary>
        private TestInformationSummary TestToTestInformationSummary(Test test, string moduleId, string moduleName)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(TestToTestInformationSummary));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"TestToTestInformationSummary:{JsonConvert.SerializeObject(test)}, moduleId:{moduleId}",
                recentMethodName: nameof(TestToTestInformationSummary));
            if (test == null)
            {
                LogUtil.Logger.Info("Trying to convert an empty test object, skipping");
                return new TestInformationSummary();
            }

            string groupId = test.IsQuickTest ? QUICK_TEST : EXTENDED_TEST;
            // `Replace` removes every occurrence of the prefix, not just a leading one. A null
            // name gives an empty id, and the description then becomes just the suffix.
            string testId = test.Name?.Replace(MapperConstants.TEST_PREFIX, "") ?? string.Empty;
            string description = testId + MapperConstants.DESCRIPTION_SUFFIX;

            // Finds the attended list for this module by exact name and checks it against the
            // original `test.Name`, before the prefix is stripped, so list entries are matched
            // against unstripped names. No list for the module yields false.
            bool IsAttendedTest = UNATTENDED_TO_ATTENDED_TESTS.Where(
                    dict => dict.Key == moduleName)
                .Select(dict => dict.Value)
                .FirstOrDefault()?.Contains(test.Name) == true;
            // Attended is the OR of the lookup above and the test's own flag, so the lookup can
            // only turn a test into an attended one, never back.
            var testInformationSummary = new TestInformationSummary
            {
                GroupID = groupId,
                Id = string.Format(
                    TEST_ID_TEMPLATE, testId, moduleId, groupId, test.Id, test.ShortName),
                Name = _tokenMapper.UnexpectedTokenToExpectedToken(testId),
                Description = _tokenMapper.UnexpectedTokenToExpectedToken(description),
                IsAttended = IsAttendedTest || test.IsAttended
            };
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(TestToTestInformationSummary));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"TestToTestInformationSummary:{JsonConvert.SerializeObject(testInformationSummary)}",
                recentMethodName: nameof(TestToTestInformationSummary));
            return testInformationSummary;
        }

        /// <summary>
        /// Copies the tool's id, name and description unchanged. Its parameters become
        /// `ToolParameter` items, and null parameters stay null. A null tool yields an empty
        /// summary.
        /// </summary>
        private ToolInformationSummary ToolToToolInformationSummary(Tool tool)
        {
            LoggerFactory.Info<ItemsToScanResponseMapper>("Start", nameof(ToolToToolInformationSummary));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"ToolToToolInformationSummary:{JsonConvert.SerializeObject(tool)}",
                recentMethodName: nameof(ToolToToolInformationSummary));
            if (tool == null)
            {
                LogUtil.Logger.Info("Trying to convert an empty tool object, skipping");
                return new ToolInformationSummary();
            }

            var toolInformationSummary = new ToolInformationSummary
            {
                Id = tool.Id,
                Name = tool.Name,
                Description = tool.Description,
                Parameters = tool.Parameters?.Select(
                        parameter => new ToolParameter
                        {
                            Id = parameter.Id,
                            Value = parameter.Value
                        }
                    )
                    .ToList()
            };
            LoggerFactory.Info<ItemsToScanResponseMapper>("End", nameof(ToolToToolInformationSummary));
            LoggerFactory.Trace<ItemsToScanResponseMapper>(
                request: $"ToolToToolInformationSummary:{JsonConvert.SerializeObject(toolInformationSummary)}",
                recentMethodName: nameof(ToolToToolInformationSummary));
            return toolInformationSummary;
        }

        /// <summary>
        /// Returns true to keep an entry and false to drop it; it is used as a `Where` predicate.
        /// It checks the name after token mapping, so the hide lists must hold mapped names.
        /// </summary>
        private bool HideModuleInfoSummary(InfoSummary infoSummary, string module)
        {
            // Upper-cased so the hide-list lookup does not depend on the module name's casing,
            // unlike the attended-test lookup.
            string moduleName = module?.ToUpperInvariant();
            // INDEX and resource-type entries are always dropped, whatever the module.
            if (infoSummary.Name.Equals(INDEX) ||
                infoSummary.Name.Equals(MapperConstants.RESOURCE_TYPE))
            {
                return false;
            }

            // Drops names that the module's hide list contains. Modules with no hide list keep all
            // remaining entries.
            if (InformationConstants.InformationListToHide.TryGetValue(
                    moduleName, out List<string> infoList) && infoList.Any(info => info == infoSummary.Name))
            {
                return false;
            }

            return true;
        }

        #endregion Methods
    }
}
