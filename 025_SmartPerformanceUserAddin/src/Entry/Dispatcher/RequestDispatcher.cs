/*
 * Routes each incoming Request to a handler through a two-level table: the contract name selects a
 * command table, and the command name selects a handler that is called with the request payload
 * and progress callback. A missing contract or command produces a 404 Response marked Last instead
 * of an exception. Any exception raised while routing, or by the handler itself, becomes a
 * Response carrying its HResult and message. The table is built once when the class initializes
 * and is read on every request.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using SmartPerformanceUserAddin.ContractHandlers;

namespace SmartPerformanceUserAddin.Entry.Dispatcher
{
    public static class RequestDispatcher
    {
        /// <summary>
        /// Keys use the default ordinal comparer, so contract and command names must match in case:
        /// Scan works, while scan gets 404. Command names need not match method names; GetStatus
        /// calls GetUtilityStatus and GetDriversInfo calls GetDriversByLocal. One handler can
        /// appear under several contracts, as SmartUtilityContract.GetDrivers does under
        /// DiskAnalyzer and LargeFileFinder.
        /// </summary>
        public static readonly Dictionary<string, Dictionary<string, CommandHandler>> ContractHandlerMap =
            new Dictionary<string, Dictionary<string, CommandHandler>>
            {
                {
                    "SmartUtility", new Dictionary<string, CommandHandler>
                    {
                        { "OpenFileLocation", SmartUtilityContract.OpenFileLocation },
                        { "OpenFile", SmartUtilityContract.OpenFile },
                        { "SelectFolder", SmartUtilityContract.SelectFolder },
                        { "GetStatus", SmartUtilityContract.GetUtilityStatus },
                    }
                },
                {
                    "SmartUtility.DiskAnalyzer", new Dictionary<string, CommandHandler>
                    {
                        { "MoveFiles", SmartUtilityContract.MoveFiles },
                        { "DeleteFiles", SmartUtilityContract.DeleteFiles },
                        { "GetPCStorage", SmartUtilityContract.GetPCStorage },
                        { "GetDrivers", SmartUtilityContract.GetDrivers},
                        { "GetDriversInfo", SmartUtilityContract.GetDriversByLocal},
                        { "LaunchAnalyze", SmartUtilityContract.LaunchAnalyze },
                        { "GetAnalyzeResult", SmartUtilityContract.GetAnalyzeResult},
                        { "CancelAnalyze",SmartUtilityContract.CancelAnalyze },
                        { "GetCancelResult",SmartUtilityContract.GetCancelResult },
                        { "GetFileTypeInfos",SmartUtilityContract.GetFileTypeInfos},
                        { "GetFiles", SmartUtilityContract.GetFiles},
                        { "Reset", SmartUtilityContract.Reset}
                    }
                },
                {
                    "SmartUtility.DuplicateFileFinder", new Dictionary<string, CommandHandler>
                    {
                        { "GetCapability",DuplicateFileFinderContract.GetCapability},
                        { "Scan",DuplicateFileFinderContract.Scan },
                        { "GetFiles",DuplicateFileFinderContract.GetFiles},
                        { "CancelScan",DuplicateFileFinderContract.CancelScan},
                        { "GetScanResult",DuplicateFileFinderContract.GetScanResult},
                        { "MoveFiles",DuplicateFileFinderContract.MoveFiles},
                        { "DeleteFiles",DuplicateFileFinderContract.DeleteFiles},
                        { "Reset", DuplicateFileFinderContract.Reset}
                    }
                },
                {
                    "SmartUtility.LargeFileFinder", new Dictionary<string, CommandHandler>
                    {
                        { "Scan",LargeFileFinderContract.Scan },
                        { "GetFiles",LargeFileFinderContract.GetFiles},
                        { "CancelScan",LargeFileFinderContract.CancelScan},
                        { "GetScanResult",LargeFileFinderContract.GetScanResult},
                        { "MoveFiles",LargeFileFinderContract.MoveFiles},
                        { "DeleteFiles",LargeFileFinderContract.DeleteFiles },
                        { "GetDrivers", SmartUtilityContract.GetDrivers},
                        { "Reset", LargeFileFinderContract.Reset}
                    }
                },
            };

        /// <summary>
        /// Example: Contract SmartUtility.LargeFileFinder with Command Reset finds the inner table,
        /// then LargeFileFinderContract.Reset, and returns that method's Response as is. With
        /// Command Pause it falls through to a 404 Response whose ErrorDesc is
        /// SmartUtility.LargeFileFinder-Pause is not supported.
        /// </summary>
        public static Response HandleRequest(Request req,
            Action<Response> progressCallback = null)
        {
            try
            {
                // A null req throws NullReferenceException, and a null Contract or Command makes
                // ContainsKey throw ArgumentNullException. The catch below turns either into an
                // error Response, not a 404.
                if (ContractHandlerMap.ContainsKey(req.Contract))
                {
                    if (ContractHandlerMap[req.Contract].ContainsKey(req.Command))
                    {
                        return ContractHandlerMap[req.Contract][req.Command](req.Payload, progressCallback);
                    }
                }
                // Type is set to Last on both error paths, while a successful handler's Response
                // keeps whatever Type the handler left on it.
                return new Response
                {
                    ErrorDesc = $"{req.Contract}-{req.Command} is not supported",
                    ErrorCode = 404,
                    Type = ResponseType.Last
                };
            }
            catch (Exception e)
            {
                return new Response
                {
                    ErrorCode = e.HResult,
                    ErrorDesc = e.Message,
                    Type = ResponseType.Last
                };
            }
        }
    }
}
