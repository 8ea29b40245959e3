/*
 * Language codes with fixed values, from EN at 0 to CHT at 23; NULLTYPE takes 24, after the last
 * language code.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum Language
    {
        EN = 0,
        FR = 1,
        IT = 2,
        DE = 3,
        ES = 4,
        NO = 5,
        SV = 6,
        FI = 7,
        DA = 8,
        NL = 9,
        PTB = 10,
        PTG = 11,
        AR = 12,
        CS = 13,
        EL = 14,
        HE = 15,
        HU = 16,
        PL = 17,
        RU = 18,
        TR = 19,
        JP = 20,
        KO = 21,
        CHS = 22,
        CHT = 23,
        NULLTYPE = 24
    }
}
