/*
 * Loads a RegistryContainer for the given path string.
 */
namespace Common.telrevex_util
{
    public interface IContainerSystem
    {
        RegistryContainer LoadContainer(string path);
    }
}
