/*
 * Contract to fetch WLAN adapter results asynchronously as a list.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RenveVel.Utilities;

namespace RenveVel.Services
{
    public interface IWlanAgent
    {
        Task<List<PayloadTypes.WlanAdapter>> GetWlanResultAsync();
    }
}
