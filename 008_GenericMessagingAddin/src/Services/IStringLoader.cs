/*
 * Asynchronously loads a string by app id and string id.
 */
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services
{
    public interface IStringLoader
    {
        Task<string> GetStringAsync(string appId, string id);
    }
}
