/*
 * Contract for registering feature keep-alive sources, signalling alive, and cancelling.
 */
namespace BrivoRix.Common
{
    public interface IKeepAliveManager
    {
        void AddFeature(IFeatureKeepAlive featureKeepAlive);
        void Alive();
        void Cancel();
    }
}
