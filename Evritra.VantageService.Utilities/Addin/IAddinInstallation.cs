namespace GarneVel.Addin
{
    /// <summary>
    /// An add-in's install hooks: the service calls Install after the add-in is installed or
    /// updated, and Uninstall when it is removed.
    /// </summary>
    public interface IAddinInstallation
    {
        void Install(string previousVersion);

        void Uninstall();
    }
}
