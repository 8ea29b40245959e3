using NormeVik.Core.Enums;
using System.Threading.Tasks;
using System;
using NormeVik.Engine.Modules;
using NormeVik.LdeApi.LdeApiManager;
using NormeVik.Core.Services;
using NormeVik.Core.DataTypes.ConfigureAddin;
using NormeVik.Core.Factories;
using NormeVik.Engine.Services;
using NormeVik.LdeApi.Manager.Interfaces;

namespace NormeVik.Services
{
    public sealed class ConfigureAddinService
    {
        private static readonly Lazy<ConfigureAddinService> _instance = new Lazy<ConfigureAddinService>(() => 
            new ConfigureAddinService());
        /// <summary>
        /// Stays true after the first Configure until Reset, so the server init mode is reset only
        /// once per host session.
        /// </summary>
        private bool _isInitServerConfigured;

        private ConfigureAddinService() { }

        public static ConfigureAddinService GetInstance()
        {
            return _instance.Value;
        }

        /// <summary>
        /// Executes the configuration workflow for the addin.
        ///
        /// The configuration workflow involves the following steps:
        /// 1. Reset the server init mode, once until the configuration is reset.
        /// 2. Update the LDE widget settings when a theme is provided.
        /// </summary>
        /// <param name="request">The configuration payload.</param>
        /// <returns> <see cref="ConfigureAddinResult.Success"/> if the configuration is successful; otherwise, returns <see cref="ConfigureAddinResult.Error"/> if the configuration fails.</returns>
        public async Task<ConfigureAddinResult> Configure(ConfigureAddinRequest request)
        {
            LoggerFactory.Info<ConfigureAddinService>("Start", nameof(Configure));
            try
            {
                // Reset is called by the process monitor when the host exits, which lets the next
                // Configure reset the server mode again.
                if(!_isInitServerConfigured)
                {
                    LoggerFactory.Trace<ConfigureAddinService>("Init server mode configured", nameof(Configure));
                    ApplyConfiguration();
                }

                // A null or empty theme leaves the widget settings unchanged; any exception in
                // either step is logged and reported as Error rather than thrown.
                if (!string.IsNullOrEmpty(request.Theme))
                {
                    LoggerFactory.Trace<ConfigureAddinService>($"LDE Widget settings updated with theme {request.Theme}", nameof(Configure));
                    await new UpdateLdeWidgetSettings().UpdateWidgetSettings(request.Theme);
                }
                
                LoggerFactory.Info<ConfigureAddinService>("Addin configured successfully", nameof(Configure));
                return ConfigureAddinResult.Success;
            }
            catch (Exception ex)
            {
                LoggerFactory.Error<ConfigureAddinService>("Error while trying to configure addin", ex, nameof(Configure));
                return ConfigureAddinResult.Error;
            }
        }

        public void Reset()
        {
            LoggerFactory.Info<ConfigureAddinService>("Addin configuration reset!", nameof(Reset));
            _isInitServerConfigured = false;
        }

        private void ApplyConfiguration()
        {
            // The flag is set only after the reset call returns, so a throwing reset is retried on
            // the next Configure.
            ServerInitModeService.GetInstance().ResetServerInitMode();
            _isInitServerConfigured = true;
        }
    }
}
