/*
 * Models the JSON welcome status file as two tutorial records, each with its page, version, done
 * flag and the user's choices. The welcome status agent reads only the welcome tutorial's done
 * flag and version.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace TalviRio.AutoLaunch.Model
{
    public class WelcomeStatus : Serialization<WelcomeStatus>
    {
        [JsonProperty(PropertyName = "gamingTutorial")]
        public Tutorial GamingTutorial { set; get; }
        [JsonProperty(PropertyName = "welcomeTutorial")]
        public Tutorial WelcomeTutorial { set; get; }
    }

    /// <summary>
    /// Holds the progress of one tutorial. The JSON keys are the camel-case names given in the
    /// attributes, not the property names.
    /// </summary>
    public class Tutorial : Serialization<Tutorial>
    {
        [JsonProperty(PropertyName = "page")]
        public int Page { set; get; }
        [JsonProperty(PropertyName = "tutorialVersion")]
        public string TutorialVersion { set; get; }
        [JsonProperty(PropertyName = "isDone")]
        public bool IsDone { set; get; }
        [JsonProperty(PropertyName = "usageType")]
        public string UsageType { set; get; }
        [JsonProperty(PropertyName = "interests")]
        public string[] Interests { set; get; }
        [JsonProperty(PropertyName = "isAutoLaunchedSelected")]
        public bool IsAutoLaunchedSelected { set; get; }
    }
}
