/*
 * Registration contract. It takes a UserIdentity, a UPE base Uri, a force flag and public keys,
 * and reports success as a Task of bool.
 */
using GenericMessagingAddin.Services.Repositories.Config;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvritraAppsApi.Models.Identity;

namespace GenericMessagingAddin.Services.Cloud
{
    public interface IRegistrar
    {
        Task<bool> RegisterAsync(UserIdentity userIdentity, Uri upeBaseUrl, bool forceRegister, IEnumerable<string> publicKeys);
    }
}
