/*
 * Severity levels with explicit values; Default is 0, the uppercase and prefixed names are aliases
 * of earlier members, and ANNOUNCE is a new value, 11.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum SeverityType
    {
        Critical = 1,
        Recommended = 2,
        Optional = 3,
        Extra = 9,
        Default = 0,
        Offer = 10,
        CRITICAL = Critical,
        RECOMMENDED = Recommended,
        OPTIONAL = Optional,
        OFFER = Offer,
        Evritra_Offer = Offer,
        SeverityTypeCritical = Critical,
        ANNOUNCE = 11
    }
}
