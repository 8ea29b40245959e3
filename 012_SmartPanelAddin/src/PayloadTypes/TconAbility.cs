/*
 * Bit flags for decoding the TconAgent.Init capability mask: features in the low bits, gamut types
 * from 256 up.
 */
namespace SmartPanelAddin.PayloadTypes
{
    public enum TconAbility : ulong
    {
        None = 0,
        DynamicOD = 1,
        BeyondVision = 2,
        ColorManagement = 4,
        GamutSwitch = 8,
        ShadowBoost = 16,
        DisplayMode = 32,
        Gamut_P3 = 256,
        Gamut_SRGB = 512,
        Gamut_Adobe = 1024
    }
}
