// Stand-in for the Windows Runtime class Windows.ApplicationModel.LimitedAccessFeatureRequestResult
// (Windows only), the answer of LimitedAccessFeatures.TryUnlockFeature; used by 044_MelroVoFocus.
namespace Windows.ApplicationModel
{
    public sealed class LimitedAccessFeatureRequestResult
    {
        internal LimitedAccessFeatureRequestResult(string featureId, LimitedAccessFeatureStatus status)
        {
            FeatureId = featureId;
            Status = status;
        }

        public string FeatureId { get; }

        public LimitedAccessFeatureStatus Status { get; }
    }
}
