/*
 * Passes a theme string to the LDE API manager's UpdateWidgetSettings, using the injected manager
 * or LdeApiManager.GetInstance() when none is given. A manager error is caught and logged by its
 * message only.
 */
using System;
using System.Threading.Tasks;
using NormeVik.Core.Factories;
using NormeVik.LdeApi.LdeApiManager;
using NormeVik.LdeApi.Manager.Interfaces;

namespace NormeVik.Engine.Services
{
    public class UpdateLdeWidgetSettings
    {
        private readonly ILdeApiManager _ldeApiManager;

        public UpdateLdeWidgetSettings(ILdeApiManager ldeApiManager = null)
        {
            _ldeApiManager = ldeApiManager ?? LdeApiManager.GetInstance();
        }

        public async Task UpdateWidgetSettings(string theme)
        {
            LoggerFactory.Info<UpdateLdeWidgetSettings>("Start", nameof(UpdateWidgetSettings));
            try
            {
                await _ldeApiManager.UpdateWidgetSettings(theme);
            }
            catch (Exception ex)
            {
                // Only the message is logged and the exception is not rethrown, so callers
                // awaiting this task do not see manager failures.
                LoggerFactory.Error<UpdateLdeWidgetSettings>(ex.Message, nameof(UpdateWidgetSettings));
            }
            finally
            {
                LoggerFactory.Info<UpdateLdeWidgetSettings>("End", nameof(UpdateWidgetSettings));
            }
        }
    }
}
