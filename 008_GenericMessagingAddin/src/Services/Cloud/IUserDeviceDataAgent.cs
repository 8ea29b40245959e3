/*
 * Asynchronously supplies the UserDeviceData used by the add-in.
 */
using UserDeviceDataAgent;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services.Cloud
{
    public interface IUserDeviceDataAgent
    {
        Task<UserDeviceData> GetUserDeviceDataAsync();
    }
}
