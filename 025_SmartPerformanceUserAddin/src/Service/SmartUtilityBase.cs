/*
 * Wraps the SDK agent's move, delete and drive-listing calls, turning the JSON strings it returns
 * into typed result objects. File lists go to the SDK as one string joined with "<>". Replies
 * carry a "code" and an optional "list" of entries, each with a "filename" and a "status". Each
 * method catches exceptions, logs them and returns a failure result instead of throwing.
 */
namespace SmartPerformanceUserAddin.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Evritra.VantageService.Utilities;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SmartPerformanceUserAddin.Helpers;
    using SmartPerformanceUserAddin.PayloadTypes.SmartUtility;

    /// <summary>
    /// Base class for feature services; each subclass passes its feature name, so the shared SDK
    /// calls act for that feature.
    /// </summary>
    public abstract class SmartUtilityBase
    {
        /// <summary>
        /// Reads the shared SmartUtilityAgent.Instance on every use, so subclasses hold no agent of
        /// their own.
        /// </summary>
        protected SmartUtilityAgent sdkAgent => SmartUtilityAgent.Instance;

        /// <summary>
        /// drivePath and driveType are passed through to the SDK unchanged.
        /// </summary>
        protected MoveFilesResult MoveFilesBySDK(string featureName, MoveFilesRequest request, string drivePath, string driveType)
        {
            try
            {
                // separate filesWithSameFolder and the rest
                var filesWithSameFolder = request.Files.Where(p => WindowsHelper.ComparePath(Path.GetDirectoryName(p), request.TargetFolder, PathRelation.Equal));
                // Except is a set operation, so a duplicate path among the remaining files is sent
                // only once.
                var filesWithDiffFolder = request.Files.Except(filesWithSameFolder);
                var resultList = new List<MoveSingleFileResult>();
                resultList.AddRange(filesWithSameFolder.Select(p => new MoveSingleFileResult
                {
                    File = p,
                    Result = false,
                    ResultDescription = "The file is already in the destination folder."
                }));

                var filesString = string.Join("<>", filesWithDiffFolder);
                var moveFilesResult = sdkAgent.MoveFiles(featureName, filesString, request.TargetFolder, drivePath, driveType);
                LogUtil.Logger.Debug("result from sdk (MoveFiles): " + moveFilesResult);
                var moveFilesJob = JObject.Parse(moveFilesResult);
                // A missing or empty "list" gives zero counts and a null ResultList, which makes
                // the callers skip their cache updates; TotalCount still counts every requested
                // file.
                if (string.IsNullOrEmpty(moveFilesJob["list"]?.ToString()))
                {
                    return new MoveFilesResult
                    {
                        TotalCount = request.Files.Length,
                        SuccessCount = 0,
                        FailCount = 0,
                        Result = moveFilesJob["code"].ToString(),
                        ResultList = null
                    };
                }

                var eachMoveResult = JArray.Parse(moveFilesJob["list"].ToString());
                // The status is compared in lower case, so "Success" and "SUCCESS" both count as
                // success; any other status is a failure.
                resultList.AddRange(eachMoveResult.Select(p => new MoveSingleFileResult
                {
                    File = p["filename"].ToString(),
                    Result = p["status"].ToString().ToLower().Equals("success"),
                    ResultDescription = $"MoveFile status is {p["status"]}"
                }));
                // The counts include the same-folder entries as failures. For example, 3 files
                // with 1 already in the target and 2 SDK successes give Success 2 and Fail 1.
                return new MoveFilesResult
                {
                    TotalCount = request.Files.Length,
                    SuccessCount = resultList.Count(p => p.Result),
                    FailCount = resultList.Count(p => !p.Result),
                    ResultList = resultList,
                    Result = moveFilesJob["code"].ToString()
                };
            }
            catch (Exception ex)
            {
                // On any exception only Result is set, to "error"; the counts and ResultList are
                // left unset.
                LogUtil.Logger.Error(ex.Message);
                return new MoveFilesResult
                {
                    Result = "error"
                };
            }
        }

        protected DeleteFilesResult DeleteFilesBySDK(string featureName, DeleteFilesRequest request)
        {
            try
            {
                // Unlike a move, a delete sends every requested file; no entry is filtered out
                // first.
                var filesString = string.Join("<>", request.Files);
                var deleteFilesResult = sdkAgent.DeleteFiles(featureName, filesString);
                LogUtil.Logger.Debug("result from sdk (DeleteFiles): " + deleteFilesResult);
                var deleteFilesJob = JObject.Parse(deleteFilesResult);
                if (string.IsNullOrEmpty(deleteFilesJob["list"]?.ToString()))
                {
                    return new DeleteFilesResult
                    {
                        TotalCount = request.Files.Length,
                        SuccessCount = 0,
                        FailCount = 0,
                        Result = deleteFilesJob["code"].ToString(),
                        ResultList = null
                    };
                }
                var eachDeleteResult = JArray.Parse(deleteFilesJob["list"].ToString());
                var resultList = eachDeleteResult.Select(p => new DeleteSingleFileResult
                {
                    File = p["filename"].ToString(),
                    Result = p["status"].ToString().ToLower().Equals("success"),
                    ResultDescription = $"DeleteFile status is {p["status"]}"
                }).ToList();
                return new DeleteFilesResult
                {
                    TotalCount = request.Files.Length,
                    SuccessCount = resultList.Count(p => p.Result),
                    FailCount = resultList.Count(p => !p.Result),
                    ResultList = resultList,
                    Result = deleteFilesJob["code"].ToString()
                };
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return new DeleteFilesResult
                {
                    Result = "error"
                };
            }
        }

        public GetDriversResult GetDriverDetails()
        {
            try
            {
                string result = sdkAgent.GetDriveDetails();
                LogUtil.Logger.Debug("result from sdk (GetDriveDetails): " + result);
                // Each element needs drivename, drivelabel, freespace and totalspace. A missing
                // name or label throws, and the catch then returns a failure.
                var driverInfos = JArray.Parse(result).Select(p => new DriverItemInfo
                {
                    Name = p["drivename"].ToString(),
                    Label = p["drivelabel"].ToString(),
                    AvailableSize = p["freespace"].Value<double>(),
                    TotalSize = p["totalspace"].Value<double>()
                }).ToList();
                // Result is true only when at least one drive came back.
                return new GetDriversResult
                {
                    Result = driverInfos.Count != 0,
                    DriverInfos = driverInfos
                };
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                return new GetDriversResult
                {
                    Result = false,
                    ResultDescription = ex.Message
                };
            }
        }
    }
}
