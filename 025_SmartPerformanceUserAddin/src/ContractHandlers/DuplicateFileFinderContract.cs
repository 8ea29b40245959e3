/*
 * Adapts duplicate-file requests to one shared finder. Each public method deserializes the JSON
 * payload into a request type where the command needs one, calls the matching finder method and
 * serializes the result into Response.Payload. The methods have the signature that
 * RequestDispatcher stores in its command map under the SmartUtility.DuplicateFileFinder contract.
 * Every method catches any exception, logs its message and returns it as ErrorCode and ErrorDesc
 * instead of throwing, so a failure reaches the caller as a normal Response whose payload this
 * method never set.
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using SmartPerformanceUserAddin.Service;

namespace SmartPerformanceUserAddin.ContractHandlers
{
    public class DuplicateFileFinderContract
    {
        /// <summary>
        /// One finder instance serves every request for the life of the process, so any state it
        /// keeps between calls is seen by every later command, whichever caller sent it.
        /// </summary>
        private static readonly IDuplicateFileFinder _duplicateFileFinder;
        /// <summary>
        /// Runs once, before the first handler runs; an exception here surfaces at the caller as
        /// TypeInitializationException, and RequestDispatcher's catch turns that into an error
        /// Response.
        /// </summary>
        static DuplicateFileFinderContract()
        {
            _duplicateFileFinder = new DuplicateFileFinder();
        }

        /// <summary>
        /// Needs no request body; the finder's capability object is returned as JSON. On failure
        /// ErrorCode carries the exception's HResult, which is distinct from the 404 the dispatcher
        /// uses for unknown commands.
        /// </summary>
        public static Response GetCapability(string payload, Action<Response> progressCallback = null)
        {
            var resp = new Response();
            try
            {
                resp.Payload = _duplicateFileFinder.GetCapability().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                resp.ErrorCode = e.HResult;
                resp.ErrorDesc = e.Message;
            }
            return resp;
        }

        public static Response Scan(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                // The payload is deserialized before the finder is called, so an error from
                // deserialization is reported through the catch below and the finder is not
                // reached.
                var req = Serialization<ScanRequest>.FromJson(payload);
                response.Payload = _duplicateFileFinder.Scan(req).ToJson();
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
                // Same flow as Scan, with GetDuplicateFilesRequest as the body; the finder's
                // answer is serialized unchanged.
                var req = Serialization<GetDuplicateFilesRequest>.FromJson(payload);
                response.Payload = _duplicateFileFinder.GetFiles(req).ToJson();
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
                response.Payload = _duplicateFileFinder.CancelScan().ToJson();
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
                response.Payload = _duplicateFileFinder.GetScanResult().ToJson();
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
                // MoveFiles returns a task, and .Result blocks this thread until the task ends. A
                // failed task throws AggregateException, so ErrorCode and ErrorDesc come from that
                // wrapper rather than from the inner exception.
                var moveFilesResult = _duplicateFileFinder.MoveFiles(moveFilesReq).Result;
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
                // Blocks on the finder's task the same way as MoveFiles, with the same
                // AggregateException wrapping on failure.
                var deleteFilesResult = _duplicateFileFinder.DeleteFiles(deleteFilesReq).Result;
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

        public static Response Reset(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                // Unlike the other handlers, this one does not serialize the result as JSON. It
                // lowercases the result's ToString form instead, so a bool result is sent as true
                // or false.
                response.Payload = _duplicateFileFinder.Reset().ToString().ToLowerInvariant();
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
