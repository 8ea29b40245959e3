namespace Common.telrevex_util
{
    /// <summary>
    /// A registry container loaded by IContainerSystem.LoadContainer; nothing reads members of it yet.
    /// </summary>
    public class RegistryContainer
    {
    }
}
