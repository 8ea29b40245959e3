/*
 * Wraps a launcher Result in a JSON object under the "result" key. The parameterless constructor
 * leaves Result null until it is set.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Contracts.AppLauncher
{
    public sealed class AppLaunchResponse : Serialization<AppLaunchResponse>
    {
        public AppLaunchResponse()
        {
        }

        /// <summary>
        /// Stores the given result as is; a null argument still serializes, as a null "result".
        /// </summary>
        public AppLaunchResponse(Result result)
        {
            Result = result;
        }

        [JsonProperty(PropertyName = "result")]
        public Result Result {get; set;}
    }

}
