using System.Collections.Generic;
using GenericMessagingAddin.PayloadTypes.Messaging;

namespace GenericMessagingAddin.Services.Preferences
{
    public interface IUserPreferenceAgent
    {
        List<CategoryGetPreference> GetAppCategoryPreferences(string appId);
    }
}
