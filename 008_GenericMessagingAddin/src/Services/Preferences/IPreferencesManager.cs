/*
 * Internal by default because it has no access modifier. It asynchronously gets an app's category
 * values as CategoryGetPreference items.
 */
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services.Preferences
{
    interface IPreferencesManager
    {
        Task<List<CategoryGetPreference>> GetAppCategoryValuesAsync(string appId);
    }
}
