/*
 * Returns an app's category preferences synchronously, unlike the Task-based policy and preference
 * calls.
 */
using System.Collections.Generic;
using Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;

namespace GenericMessagingAddin.Services.Preferences
{
    public interface IUserPreferenceAgent
    {
        List<CategoryGetPreference> GetAppCategoryPreferences(string appId);
    }
}
