// Stand-in for the trigger ids of the OLED engine library dotnetClassLibraryExport (a vendor
// assembly, not in the tree), used by 024_SpectrumCoreWrap.
namespace dotnetClassLibraryExport
{
    public enum TriggerID
    {
        eT_None,
        eT_Running,
        eT_KMIdle,
        eT_KMIdleHalf,
        eT_FullScreen
    }
}
