/*
 * Wi-Fi authentication algorithm codes; WPA3 and WPA3_ENT_192 share the value 8 and compare equal.
 */
namespace RenveVel.PayloadTypes

{
    public enum AuthenticationAlgorithm
    {

        Unknown = 0,
        Open = 1,
        SHARED_KEY = 2,
        WPA = 3,
        WPA_PSK = 4,
        WPA_NONE = 5,
        RSNA = 6,
        RSNA_PSK = 7,
        WPA3 = 8,
        WPA3_ENT_192 = 8,
        WPA3_SAE = 9,
        OWE = 10,
        WPA3_ENT = 11,
        IHV_START = 12,
        IHV_END = 13,
    }

}
