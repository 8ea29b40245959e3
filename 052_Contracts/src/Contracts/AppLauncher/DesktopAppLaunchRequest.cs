/*
 * Carries one DesktopAppLaunchDetails under the JSON key "desktopAppLaunchDetails". An absent key
 * leaves the property null, so check it before use.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Contracts.AppLauncher
{
    public sealed class DesktopAppLaunchRequest : Serialization<DesktopAppLaunchRequest>
    {
        [JsonProperty(PropertyName = "desktopAppLaunchDetails")]
        public DesktopAppLaunchDetails DesktopAppLaunchDetails { get; set; }
    }
}
