/*
 * Adapts large-file requests to one finder held for the life of the process, following the same
 * pattern as the duplicate-file handlers. Each method deserializes the JSON payload when the
 * command has a body, calls the finder and puts the JSON result into Response.Payload.
 * RequestDispatcher maps these methods under the SmartUtility.LargeFileFinder contract, but
 * GetDrivers in that contract is answered by SmartUtilityContract instead of by a method here.
 * Each method catches its own exceptions, logs the message and returns it as ErrorCode and
 * ErrorDesc.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using SmartPerformanceUserAddin.PayloadTypes.LargeFileFinder;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using SmartPerformanceUserAddin.Service;

namespace SmartPerformanceUserAddin.ContractHandlers
{
    public class LargeFileFinderContract
    {
        /// <summary>
        /// Created once by the static constructor and shared by every request, so any state the
        /// finder keeps between calls is seen by all later commands.
        /// </summary>
        private static readonly ILargeFileFinder _largeFileFinder;

        static LargeFileFinderContract()
        {
            _largeFileFinder = new LargeFileFinder();
        }

        public static Response Scan(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                // The body is parsed as LffScanRequest before the finder runs; an error in either
                // parsing or scanning is returned through the catch.
                var scanRequest = Serialization<LffScanRequest>.FromJson(payload);
                response.Payload = _largeFileFinder.Scan(scanRequest).ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = e.HResult;
                response.ErrorDesc = e.Message;
            }
            return response;
        }

        public static Response GetFiles(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                // The body is parsed as LffGetFilesRequest, and the finder's answer is sent back
                // serialized unchanged.
                var req = Serialization<LffGetFilesRequest>.FromJson(payload);
                response.Payload = _largeFileFinder.GetFiles(req).ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = e.HResult;
                response.ErrorDesc = e.Message;
            }
            return response;
        }

        public static Response CancelScan(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                response.Payload = _largeFileFinder.CancelScan().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = e.HResult;
                response.ErrorDesc = e.Message;
            }
            return response;
        }

        public static Response GetScanResult(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                response.Payload = _largeFileFinder.GetScanResult().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = e.HResult;
                response.ErrorDesc = e.Message;
            }
            return response;
        }

        public static Response MoveFiles(string payload,
            Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                var moveFilesReq = Serialization<MoveFilesRequest>.FromJson(payload);
                // Uses the same MoveFilesRequest type as the duplicate-file handler. .Result
                // blocks until the finder's task completes, and a failed task surfaces as
                // AggregateException, whose HResult and message are what the caller receives.
                var moveFilesResult = _largeFileFinder.MoveFiles(moveFilesReq).Result;
                response.Payload = moveFilesResult.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = e.HResult;
                response.ErrorDesc = e.Message;
            }
            return response;
        }

        public static Response DeleteFiles(string payload,
            Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                var deleteFilesReq = Serialization<DeleteFilesRequest>.FromJson(payload);
                // Blocks on the task the same way as MoveFiles; the body type DeleteFilesRequest
                // is the same one the duplicate-file handler uses.
                var deleteFilesResult = _largeFileFinder.DeleteFiles(deleteFilesReq).Result;
                response.Payload = deleteFilesResult.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = e.HResult;
                response.ErrorDesc = e.Message;
            }
            return response;
        }

        public static Response Reset(string payload,Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                // Returns the lowercased ToString of the finder's result instead of JSON, the same
                // text form the duplicate-file Reset produces.
                response.Payload = _largeFileFinder.Reset().ToString().ToLowerInvariant();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                response.ErrorCode = e.HResult;
                response.ErrorDesc = e.Message;
            }

            return response;
        }
    }
}
