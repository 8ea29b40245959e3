/*
 * Registry value kinds; REG_SZ (0) and SZ (4) are separate values, not aliases.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum KeyType
    {
        REG_SZ = 0,
        REG_BINARY = 1,
        REG_DWORD = 2,
        REG_EXPAND_SZ = 3,
        SZ = 4,
        DWORD = 5,
        EXPAND_SZ = 6,
        MULTI_SZ = 7
    }
}
