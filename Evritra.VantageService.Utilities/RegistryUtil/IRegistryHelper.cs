namespace Evritra.VantageService.Utilities.RegistryUtil
{
    /// <summary>
    /// The registry access that RegistryHelper gives, as callers name it.
    /// </summary>
    public interface IRegistryHelper : IRegistryQuery
    {
    }
}
