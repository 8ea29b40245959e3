/*
 * Setting keys that InitiateSessionCommand writes and CollectDataCommand reads back.
 */
namespace GarneVel.VirtualExpertAddin.Utils
{
    public static class AddinSettingKeys
    {
        public const string VeBffBaseUriKey = "veBffBaseUri";
        public const string VeClientIdKey = "veClientId";
    }
}
