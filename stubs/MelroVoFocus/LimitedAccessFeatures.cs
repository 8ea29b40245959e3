// Stand-in for the Windows Runtime class Windows.ApplicationModel.LimitedAccessFeatures, which exists
// only on Windows 10/11; used by 044_MelroVoFocus to unlock the focus-session feature. No Windows
// feature can be unlocked here, so every request comes back Unavailable.
namespace Windows.ApplicationModel
{
    public static class LimitedAccessFeatures
    {
        public static LimitedAccessFeatureRequestResult TryUnlockFeature(string featureId, string token, string attestation)
        {
            return new LimitedAccessFeatureRequestResult(featureId, LimitedAccessFeatureStatus.Unavailable);
        }
    }
}
