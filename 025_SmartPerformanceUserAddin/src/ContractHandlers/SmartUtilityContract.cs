/*
 * Exposes disk-analysis operations as handlers that take a payload string and return a Response,
 * matching the CommandHandler delegate. Each handler builds a new Response, parses the JSON
 * payload into a typed request when the operation needs one, calls the one shared analyzer, and
 * puts the result, serialized as JSON, in Payload. Exceptions thrown in the try block are not
 * rethrown. Their message is logged and copied to ErrorDesc, and their HResult goes to ErrorCode,
 * so callers check those fields instead of catching. Only the analyze launch and result handlers
 * use the progress callback, which receives each update as its own Response.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using SmartPerformanceUserAddin.Entry.Dispatcher;
using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;
using SmartPerformanceUserAddin.Service;
using System;

namespace SmartPerformanceUserAddin.ContractHandlers
{
    public class SmartUtilityContract
    {
        /// <summary>
        /// Static and created once for the class, so every handler and every caller shares this one
        /// analyzer. Handlers that send no request, such as result, cancel and reset, can only act
        /// on what this instance keeps between calls.
        /// </summary>
        private static readonly IDiskAnalyze diskAnalyzer = new DiskAnalyzer();

        /// <summary>
        /// The payload must be JSON for an OpenFileLocationRequest. If parsing throws, the failure
        /// is reported in the returned Response. progressCallback is here only to fit the shared
        /// handler signature, and this handler ignores it.
        /// </summary>
        public static Response OpenFileLocation(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                var request = SerializeUtil.Serialization<OpenFileLocationRequest>.FromJson(payload);
                result.Payload = diskAnalyzer.OpenFileLocation(request).ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response OpenFile(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                var request = SerializeUtil.Serialization<OpenFileRequest>.FromJson(payload);
                result.Payload = diskAnalyzer.OpenFile(request).ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response MoveFiles(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                var request = SerializeUtil.Serialization<MoveFilesRequest>.FromJson(payload);
                // .Result blocks this thread until the move task ends. A failure inside the task
                // comes out wrapped in an AggregateException, so ErrorCode and ErrorDesc then
                // describe that wrapper, not the inner exception.
                var operateResult = diskAnalyzer.MoveFiles(request).Result;
                result.Payload = operateResult.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response DeleteFiles(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                var request = SerializeUtil.Serialization<DeleteFilesRequest>.FromJson(payload);
                // Blocks on .Result the same way as MoveFiles, so the handler returns only after
                // the delete task has finished.
                var operateResult = diskAnalyzer.DeleteFiles(request).Result;
                result.Payload = operateResult.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Ignores the payload completely, because the storage summary takes no request.
        /// </summary>
        public static Response GetPCStorage(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                result.Payload = diskAnalyzer.GetPCStorage().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response GetDrivers(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                result.Payload = diskAnalyzer.GetDriverDetails().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        /// <summary>
        /// Like GetDrivers, this ignores the payload; the two differ only in which analyzer method
        /// builds the GetDriversResult.
        /// </summary>
        public static Response GetDriversByLocal(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                result.Payload = diskAnalyzer.GetDriversByLocal().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }


        public static Response SelectFolder(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                // If the analyzer returns no SelectFolderResult, the null-conditional leaves
                // Payload null instead of failing on ToJson.
                result.Payload = diskAnalyzer.SelectFolder()?.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response LaunchAnalyze(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                var request = SerializeUtil.Serialization<LaunchAnalyzeRequest>.FromJson(payload);
                // Turns the analyzer's typed progress into the transport form: each
                // AnalyzeProgress becomes a separate Response holding only its JSON, with no error
                // fields set. If the caller passed no callback, updates are dropped without
                // notice.
                Action<AnalyzeProgress> callback = (progress) =>
                {
                    progressCallback?.Invoke(new Response { Payload = progress.ToJson() });
                };
                // The returned launch result is whatever the analyzer reports at the moment
                // LaunchAnalyze returns. Later progress reaches the caller only through the
                // callback above.
                var launchResult = diskAnalyzer.LaunchAnalyze(request, callback);
                result.Payload = launchResult.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response GetAnalyzeResult(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                // Uses the same progress adapter as LaunchAnalyze. No request is read, so the
                // result comes from analysis state held in the shared analyzer.
                Action<AnalyzeProgress> callback = (progress) =>
                {
                    progressCallback?.Invoke(new Response { Payload = progress.ToJson() });
                };
                var getResult = diskAnalyzer.GetAnalyzeResult(callback);
                result.Payload = getResult.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response CancelAnalyze(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                // Both cancel handlers ignore the payload and return a CancelAnalyzeResult from
                // the shared analyzer.
                result.Payload = diskAnalyzer.CancelAnalyze().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response GetCancelResult(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                result.Payload = diskAnalyzer.GetCancelResult().ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response GetUtilityStatus(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                // Reads status from the SmartUtilityAgent singleton, not from diskAnalyzer, so the
                // value reflects that object's state.
                result.Payload = SmartUtilityAgent.Instance.UtilityStatus.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response GetFileTypeInfos(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                // The payload is parsed into a GetFileTypeInfosRequest; GetFiles below does the
                // same with a GetFilesRequest.
                var request = SerializeUtil.Serialization<GetFileTypeInfosRequest>.FromJson(payload);
                var infosResult = diskAnalyzer.GetFileTypeInfos(request);
                result.Payload = infosResult.ToJson();
            }
            catch (Exception ie)
            {
                LogUtil.Logger.Error(ie.Message);
                result.ErrorCode = ie.HResult;
                result.ErrorDesc = ie.Message;
            }
            return result;
        }

        public static Response GetFiles(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                var request = SerializeUtil.Serialization<GetFilesRequest>.FromJson(payload);
                var getResult = diskAnalyzer.GetFiles(request);
                result.Payload = getResult.ToJson();
            }
            catch (Exception ie)
            {
                LogUtil.Logger.Error(ie.Message);
                result.ErrorCode = ie.HResult;
                result.ErrorDesc = ie.Message;
            }
            return result;
        }

        public static Response CloseSubMenu(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                // The raw payload string goes straight to the analyzer without JSON parsing, so
                // the caller's text reaches CloseSubMenu unchanged.
                var cancelResult = diskAnalyzer.CloseSubMenu(payload);
                
                result.Payload = cancelResult.ToJson();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }

        public static Response Reset(string payload, Action<Response> progressCallback = null)
        {
            var result = new Response();
            try
            {
                // bool.ToString gives "True" or "False". Lowercasing turns these into "true" or
                // "false", the JSON boolean literals, so Payload parses like any serialized bool.
                result.Payload = diskAnalyzer.Reset().ToString().ToLowerInvariant();
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error(e.Message);
                result.ErrorCode = e.HResult;
                result.ErrorDesc = e.Message;
            }
            return result;
        }
    }
}
