// Stand-in for the feature ids of the OLED engine library dotnetClassLibraryExport (a vendor
// assembly, not in the tree), used by 024_SpectrumCoreWrap.
namespace dotnetClassLibraryExport
{
    public enum SpectrumFeatureID
    {
        eSF_TaskbarHide,
        eSF_TaskbarDim,
        eSF_BackGroundDim,
        eSF_DisplayDim,
        eSF_ScreenOff,
        eSF_Gamut
    }
}
