namespace GenericMessagingAddin.Shared.Settings
{
    /// <summary>
    /// Opens settings containers (registry keys) by path.
    /// </summary>
    public interface IContainerSystem
    {
        /// <summary>
        /// Null when nothing exists at the path.
        /// </summary>
        IContainer LoadContainer(string path);
    }
}
