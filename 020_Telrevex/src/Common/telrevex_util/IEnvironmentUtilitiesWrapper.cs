/*
 * Exposes a single yes-or-no environment check through a replaceable interface.
 */
namespace Common.telrevex_util
{
    public interface IEnvironmentUtilitiesWrapper
    {
        bool IsOnlyVantageLEInstalled();
    }
}
