/*
 * Contract exposing whether a feature currently counts as enabled.
 */
namespace BrivoRix.Common
{
    public interface IFeatureKeepAlive
    {
        bool Enabled { get; }
    }
}
