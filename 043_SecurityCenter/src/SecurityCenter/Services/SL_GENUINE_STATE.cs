/*
 * Genuine-state codes 0 to 3 with explicit values; SL_GEN_STATE_LAST, 4, follows them.
 */
namespace SecurityCenter.Services
{
    public enum SL_GENUINE_STATE
    {
        SL_GEN_STATE_IS_GENUINE = 0,
        SL_GEN_STATE_INVALID_LICENSE = 1,
        SL_GEN_STATE_TAMPERED = 2,
        SL_GEN_STATE_OFFLINE = 3,
        SL_GEN_STATE_LAST = 4
    }
}
