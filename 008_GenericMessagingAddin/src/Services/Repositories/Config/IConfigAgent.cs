/*
 * Asynchronously supplies the add-in's AddinConfiguration.
 */
using System.Threading.Tasks;
using GenericMessagingAddin.Shared;

namespace GenericMessagingAddin.Services.Repositories.Config
{
    public interface IConfigAgent
    {
        Task<AddinConfiguration> GetConfigurationAsync();
    }
}
