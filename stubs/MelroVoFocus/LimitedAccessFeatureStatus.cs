// Stand-in for the Windows Runtime enum Windows.ApplicationModel.LimitedAccessFeatureStatus (Windows
// only); used by 044_MelroVoFocus.
namespace Windows.ApplicationModel
{
    public enum LimitedAccessFeatureStatus
    {
        Unavailable,
        Available,
        AvailableWithoutToken,
        Unknown
    }
}
