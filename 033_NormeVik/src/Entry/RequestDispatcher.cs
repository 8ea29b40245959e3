/*
 * Routes an incoming Request to a handler by turning its Contract and Command strings into lookup
 * keys and searching two nested tables. The contract string yields a name and a version, and the
 * command string yields a name, a segment and a version; versions default to 1.0 and the segment
 * defaults to General. The payload-only table is searched first, and its handlers get just the
 * payload. The second table's handlers get the whole Request. A key found in neither table yields
 * a not-supported response, and an exception thrown by a handler comes back as a response instead
 * of propagating.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.ContractHandlers.ChangeServerMode;
using NormeVik.ContractHandlers.ConfigureAddin;
using NormeVik.ContractHandlers.DoExecutionTool;
using NormeVik.ContractHandlers.GetAddinInfo;
using NormeVik.ContractHandlers.GetEstimatedTimes;
using NormeVik.ContractHandlers.GetLastScanDate;
using NormeVik.ContractHandlers.Legacy.CancelScan;
using NormeVik.ContractHandlers.Legacy.DoRecoverBadSectors;
using NormeVik.ContractHandlers.Legacy.DoScan;
using NormeVik.ContractHandlers.Legacy.GetContractVersion;
using NormeVik.ContractHandlers.Legacy.GetDevicesRecoverBadSectors;
using NormeVik.ContractHandlers.Legacy.GetItemsToScan;
using NormeVik.ContractHandlers.Legacy.GetPreScanInformation;
using NormeVik.ContractHandlers.Legacy.GetPreviousScansResults;
using NormeVik.ContractHandlers.Legacy.GetScanLog;
using NormeVik.ContractHandlers.Legacy.GetStatus;
using NormeVik.ContractHandlers.Legacy.ScheduleScan;
using NormeVik.Core.Enums;
using NormeVik.Engine.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace NormeVik.Entry
{
    /// <summary>
    /// Holds no state except the two read-only maps, which are built once when the type initializes
    /// and are only read by the code here.
    /// </summary>
    public static class RequestDispatcher
    {
        /// <summary>
        /// Signature for handlers that need only the payload string; the Handle methods of the
        /// command classes above match it.
        /// </summary>
        public delegate Response CommandHandler(string payload, Action<Response> progressCallback = null);
        /// <summary>
        /// Signature for handlers that receive the full Request; only the entries of
        /// CompleteContractHandlerMap use it.
        /// </summary>
        public delegate Response CompleteCommandHandler(Request req, Action<Response> progressCallback = null);

        /// <summary>
        /// The outer key is (contract name, contract version) and the inner key is (command name,
        /// segment, command version). It holds only the General contract at 1.0, with five entries,
        /// all in the General segment; GetAddinInfo is the only command here with two versions.
        /// </summary>
        private static readonly Dictionary<ValueTuple<string, double>, Dictionary<ValueTuple<string, SegmentType, double>, RequestDispatcher.CompleteCommandHandler>> CompleteContractHandlerMap = new Dictionary<ValueTuple<string, double>, Dictionary<ValueTuple<string, SegmentType, double>, RequestDispatcher.CompleteCommandHandler>> { 
    { 
        new ValueTuple<string, double>("SystemManagement.HardwareScan.General", 1.0),
        new Dictionary<ValueTuple<string, SegmentType, double>, RequestDispatcher.CompleteCommandHandler> { 
        /*Common*/
            {
                new ValueTuple<string, SegmentType, double>("GetAddinInfo", SegmentType.General, 1.0),
                new RequestDispatcher.CompleteCommandHandler(GetAddinInfoCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetAddinInfo", SegmentType.General, 2.0),
                new RequestDispatcher.CompleteCommandHandler(GetAddinInfoCommand.HandleV2)
            },
            {
                new ValueTuple<string, SegmentType, double>("ConfigureAddin", SegmentType.General, 1.0),
                new RequestDispatcher.CompleteCommandHandler(ConfigureAddinCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("ChangeServerMode", SegmentType.General, 1.0),
                new RequestDispatcher.CompleteCommandHandler(ChangeServerModeCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("DoExecutionThermalTool", SegmentType.General, 1.0),
                new RequestDispatcher.CompleteCommandHandler(DoExecutionThermalToolCommand.Handle)
            }
        }
    }
};

        private static readonly Dictionary<ValueTuple<string, double>, Dictionary<ValueTuple<string, SegmentType, double>, RequestDispatcher.CommandHandler>> ContractHandlerMap = new Dictionary<ValueTuple<string, double>, Dictionary<ValueTuple<string, SegmentType, double>, RequestDispatcher.CommandHandler>> { 
    { 
        new ValueTuple<string, double>("SystemManagement.HardwareScan.General", 1.0),
        new Dictionary<ValueTuple<string, SegmentType, double>, RequestDispatcher.CommandHandler> { 
        /*Legacy Commands*/
            {
                new ValueTuple<string, SegmentType, double>("GetContractVersion", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetContractVersionCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-ItemsToScan", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetItemsToScanCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-ItemsToScan", SegmentType.General, 2.0),
                new RequestDispatcher.CommandHandler(GetItemsToScanCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-ItemsToScan", SegmentType.General, 3.0),
                new RequestDispatcher.CommandHandler(GetItemsToScanCommand.HandleV3)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-ItemsToScan", SegmentType.General, 4.0),
                new RequestDispatcher.CommandHandler(GetItemsToScanCommand.HandleV4)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetDevicesRecoverBadSectors", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetDevicesRecoverBadSectorsCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-PreScanInformation", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetPreScanInformationCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Do-Scan", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(DoScanCommand.Handle)
            },            
            {
                new ValueTuple<string, SegmentType, double>("Do-Scan", SegmentType.Commercial, 1.0),
                new RequestDispatcher.CommandHandler(DoScanCommand.HandleCommercial)
            },
            {
                new ValueTuple<string, SegmentType, double>("Cancel-Scan", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(CancelScanCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("DoRecoverBadSectors", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(DoRecoverBadSectorsCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetPreviousResults", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetPreviousResultsCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetPreviousResults", SegmentType.General, 2.0),
                new RequestDispatcher.CommandHandler(GetPreviousResultsCommand.HandleV2)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetPreviousResults", SegmentType.General, 3.0),
                new RequestDispatcher.CommandHandler(GetPreviousResultsCommand.HandleV3)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetScanLog", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetScanLogCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetScanLog", SegmentType.General, 2.0),
                new RequestDispatcher.CommandHandler(GetScanLogCommand.HandleV2)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetScanLog", SegmentType.General, 3.0),
                new RequestDispatcher.CommandHandler(GetScanLogCommand.HandleV3)
            },
            {
                new ValueTuple<string, SegmentType, double>("GetScanLog", SegmentType.General, 4.0),
                new RequestDispatcher.CommandHandler(GetScanLogCommand.HandleV4)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-Status", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetStatusCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Create-ScheduleScan", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(CreateScheduleScanCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Create-ScheduleScan", SegmentType.General, 2.0),
                new RequestDispatcher.CommandHandler(CreateScheduleScanCommand.HandleV2)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-ScheduleScan", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetScheduleScanCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Delete-ScheduleScan", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(DeleteScheduleScanCommand.Handle)
            },
            /*NOT Legacy Commands*/
            {
                new ValueTuple<string, SegmentType, double>("GetLastScanDate", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetLastScanDateCommand.Handle)
            },
            {
                new ValueTuple<string, SegmentType, double>("Get-EstimatedTime", SegmentType.General, 1.0),
                new RequestDispatcher.CommandHandler(GetEstimatedTimesCommand.Handle)
            }
        }
    }
};
        /// <summary>
        /// Both split calls run before the try block. An exception they raise, such as a
        /// FormatException from Double.Parse, therefore leaves this method instead of becoming a
        /// response. If a key ever appeared in both maps, the payload-only handler would be chosen,
        /// because that map is checked first.
        /// </summary>
        public static Response HandleRequest(Request req, Action<Response> progressCallback = null)
        {
            (string contractName, double contractVersion) = SplitContractVersion(req.Contract);
            (string commandName, SegmentType segment, double commandVersion) = SplitCommandVersion(req.Command);
            try
            {
                // The outer and inner keys are each checked with ContainsKey before indexing, so a
                // missing key skips the map and never raises KeyNotFoundException.
                if (ContractHandlerMap.ContainsKey((contractName, contractVersion)) && ContractHandlerMap[(contractName, contractVersion)].ContainsKey((commandName, segment, commandVersion)))
                {
                    // Only req.Payload and the callback reach these handlers; the Request's other
                    // fields are not passed on.
                    return ContractHandlerMap[(contractName, contractVersion)][(commandName, segment, commandVersion)](req.Payload, progressCallback);
                }
                if (CompleteContractHandlerMap.ContainsKey((contractName, contractVersion)) && CompleteContractHandlerMap[(contractName, contractVersion)].ContainsKey((commandName, segment, commandVersion)))
                {
                    return CompleteContractHandlerMap[(contractName, contractVersion)][(commandName, segment, commandVersion)](req, progressCallback);
                }
                // The message echoes the unparsed strings. For example, contract
                // "SystemManagement.HardwareScan.General" with command "Foo@2" gives
                // "SystemManagement.HardwareScan.General-Foo@2 is not supported".
                return new Response
                {
                    ErrorDesc = req.Contract + "-" + req.Command + " is not supported",
                    ErrorCode = (int)Constants.ErrorCode.CommandNotFound,
                    Type = ResponseType.Success
                };
            }
            catch (Exception ex)
            {
                // Any handler exception becomes a response carrying its HResult and message; Type
                // is Success, as for the 404.
                return new Response
                {
                    ErrorCode = ex.HResult,
                    ErrorDesc = ex.Message,
                    Type = ResponseType.Success
                };
            }
        }

        /// <summary>
        /// A string containing '@' splits into a name and a version. A null or empty string, or one
        /// without '@', keeps the whole string as the name with version 1.0. So
        /// "SystemManagement.HardwareScan.General@1" and the bare name both give the key that both
        /// maps contain.
        /// </summary>
        private static ValueTuple<string, double> SplitContractVersion(string contract)
        {
            string name = contract;
            double version = 1.0;
            if (!string.IsNullOrEmpty(name) && name.Contains("@"))
            {
                string[] parts = name.Split(new char[] { '@' });
                name = parts[0];
                // Only the first two pieces are used, so "A@1@2" reads as version 1. The invariant
                // culture makes "1.5" parse with a dot on every machine locale, and an empty or
                // non-numeric version such as "A@" throws FormatException.
                version = Double.Parse(parts[1], CultureInfo.InvariantCulture);
            }
            return new ValueTuple<string, double>(name, version);
        }

        /// <summary>
        /// Parses "name:segment@version", splitting off the version first, so the segment must come
        /// before '@'. "Do-Scan:Commercial@1" gives (Do-Scan, Commercial, 1.0), while
        /// "Do-Scan@1:Commercial" makes Double.Parse fail on "1:Commercial".
        /// </summary>
        private static ValueTuple<string, SegmentType, double> SplitCommandVersion(string command)
        {
            string name = command;
            double version = 1.0;
            SegmentType segmentType = SegmentType.General;
            if (!string.IsNullOrEmpty(name))
            {
                if (name.Contains("@"))
                {
                    string[] parts = name.Split(new char[] { '@' });
                    name = parts[0];
                    version = Double.Parse(parts[1], CultureInfo.InvariantCulture);
                }
                if (name.Contains(":"))
                {
                    string[] parts = name.Split(new char[] { ':' });
                    name = parts[0];
                    // Enum.IsDefined with a string matches member names only and is
                    // case-sensitive. An unknown or differently cased segment such as "commercial"
                    // leaves General in place, while the suffix is still stripped from the name.
                    if (Enum.IsDefined(typeof(SegmentType), parts[1]))
                    {
                        segmentType = (SegmentType)Enum.Parse(typeof(SegmentType), parts[1]);
                    }
                }
            }
            // A null or empty command passes through with the defaults, matches no map entry, and
            // so ends in the not-supported response.
            return new ValueTuple<string, SegmentType, double>(name, segmentType, version);
        }
    }
}
