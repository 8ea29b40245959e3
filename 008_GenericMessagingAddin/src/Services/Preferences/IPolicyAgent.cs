using System.Collections.Generic;
using System.Threading.Tasks;
using GenericMessagingAddin.PayloadTypes.Messaging;

namespace GenericMessagingAddin.Services.Preferences
{
    public interface IPolicyAgent
    {
        Task<List<CategoryGetPreference>> GetAppCategoryPoliciesAsync(string appId);
    }
}
