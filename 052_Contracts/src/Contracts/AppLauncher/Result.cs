/*
 * Result carries "success" as a string and "errorCode" as an int. The ErrorCode enum lists numeric
 * codes that are stored through a cast, for example (int)ErrorCode.NotFound gives 404 and
 * (int)ErrorCode.Exception gives 498.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;

namespace Contracts.AppLauncher
{
    public sealed class Result : Serialization<Result>
    {
        [JsonProperty(PropertyName = "success")]
        public string Success { get; set; }

        /// <summary>
        /// An int, not the enum type, so any integer deserializes, including values the enum does
        /// not name.
        /// </summary>
        [JsonProperty(PropertyName = "errorCode")]
        public int ErrorCode { get; set; }
    }

    public enum ErrorCode
    {
        Ok = 0,
        ExecutionFail = 1,
        ValidationFail = 2,
        NotFound = 404,
        Exception = 498
    }

}
