namespace Evritra.Modern.Utilities.Services.Wrappers.Settings
{
    /// <summary>
    /// Opens containers by path.
    /// </summary>
    public interface IContainerSystem
    {
        /// <summary>
        /// Null when nothing exists at the path.
        /// </summary>
        IContainer LoadContainer(string path);
    }
}
