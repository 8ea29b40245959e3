/*
 * Cipher algorithm codes, not bit flags; WPA_USE_GROUP and RSN_USE_GROUP share 0x100 and compare
 * equal.
 */
namespace RenveVel.PayloadTypes
{
    public enum CipherAlgorithm
    {
        None = 0,
        WEP40 = 1,
        TKIP = 2,
        CCMP = 4,
        WEP104 = 5,

        WPA_USE_GROUP = 0x00000100,
        RSN_USE_GROUP = 0x00000100,

        WEP = 0x101,
        IHV_START = 0x102,
        IHV_END = 0x103,
    }
}
