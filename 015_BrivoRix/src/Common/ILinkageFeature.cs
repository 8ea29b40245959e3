/*
 * Contract for a feature whose on/off state can be set.
 */
namespace BrivoRix.Common
{
    public interface ILinkageFeature
    {
        void SetState(bool value);
    }
}
