using Evritra.Modern.Utilities.Services.Wrappers.Settings;
namespace UsageReminder
{
    /// <summary>
    /// Defines Methods to Read and Write Registry Values
    /// </summary>
    public interface IRegistryAgent
    {
        /// <summary>
        /// Get the Registry values
        /// </summary>
        /// <param name="registryName">Regisitry Name</param>
        /// <returns></returns>
        string GetRegistryValue(string registryName);

        /// <summary>
        /// Get the values from AD.
        /// </summary>
        /// <returns></returns>
        IContainer GetADRegistry();
        /// <summary>
        /// Set the values to Registry 
        /// </summary>
        /// <param name="notificationId"></param>
        /// <param name="current"></param>
        bool SetRegistryValues(string notificationId, string current);
    }
}
