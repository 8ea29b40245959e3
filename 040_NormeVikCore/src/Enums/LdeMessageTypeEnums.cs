/*
 * Message levels numbered from INFORMATION at 0 to EXCEPTION at 7.
 */
namespace NormeVik.Core.Enums
{
    public enum LdeMessageTypeEnums 
    { 
        INFORMATION,
        WARNING,
        ERROR,
        CRITICAL,
        UNKNOWN,
        INFO,
        CAUTION,
        EXCEPTION
    }
}
