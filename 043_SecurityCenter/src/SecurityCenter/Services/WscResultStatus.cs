/*
 * Four result codes, implicitly 0 to 3, so SUCCESS is the default zero.
 */
namespace SecurityCenter.Services
{
    public enum WscResultStatus
    {
        SUCCESS,
        FAILED,
        WSCFAILED,
        MCAFEEFAILED
    }
}
