namespace Evritra.Modern.Utilities.Services.Wrappers.Settings
{
    /// <summary>
    /// One named value of a container.
    /// </summary>
    public interface IContainerValue
    {
        string GetName();

        string GetValueAsString();
    }
}
