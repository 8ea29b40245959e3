/*
 * Asynchronously returns the category policies for an app as a list of CategoryGetPreference.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;

namespace GenericMessagingAddin.Services.Preferences
{
    public interface IPolicyAgent
    {
        Task<List<CategoryGetPreference>> GetAppCategoryPoliciesAsync(string appId);
    }
}
