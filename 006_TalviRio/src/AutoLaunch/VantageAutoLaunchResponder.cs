/*
 * Singleton entry point for the daily auto-launch event and for requests that read, set or clear
 * the startup auto-launch toggle. On the daily event it tries the new-feature launch first and
 * falls back to the legacy agent only when that returns false. In either case it then refreshes
 * the startup registry entry. Every handler builds fresh providers and agents for its own call, so
 * no state is shared between calls apart from the singleton itself. The toggle handlers turn JSON
 * payloads into agent calls and agent results back into JSON. Failures are logged and reported
 * through ErrorCode -1 and ErrorDesc.
 */
using Contracts.AutoLaunch;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using TalviRio.AutoLaunch.Service;
using TalviRio.Utilities;
using System;
using System.Threading.Tasks;

namespace TalviRio.AutoLaunch
{
    public class VantageAutoLaunchResponder
    {
        /// <summary>
        /// Lazy&lt;T&gt; with a factory uses thread-safe initialization by default, so concurrent
        /// first calls share one instance.
        /// </summary>
        private static Lazy<VantageAutoLaunchResponder> instance = new Lazy<VantageAutoLaunchResponder>(() => { return new VantageAutoLaunchResponder(); });

        private VantageAutoLaunchResponder()
        {
        }

        public static VantageAutoLaunchResponder GetInstance()
        {
            return instance.Value;
        }

        /// <summary>
        /// Nothing here catches exceptions. An exception from either launch path propagates to the
        /// caller and skips the startup registry refresh.
        /// </summary>
        public async Task RespondToDailyEventAsync()
        {
            var isNewFeatureAutoLaunched = await NewFeatureAutoLaunchAsync();
            if (!isNewFeatureAutoLaunched)
            {
                await LegacyAutoLaunchAsync();
            }

            UpdateStartupAutoLaunchRegistry();
        }

        private static async Task LegacyAutoLaunchAsync()
        {
            IAutoLaunchSettingsProvider settingProvider = new AutoLaunchSettingsProvider();
            IInternetStatusProvider internetStatusProvider = new InternetStatusProvider();
            IVersionProvider versionAgent = new VantageVersionProvider();
            MachineRelatedInfoAgent machineInfoProvider = new MachineRelatedInfoAgent();
            // Awaited before the agent is built, so the agent is only constructed once machine
            // info initialization has finished.
            await machineInfoProvider.InitializeMachineInfo();
            IAdPolicyProvider adPolicyProvider = new EvritraAdPolicyProvider();
            IOobeAgent oobeAgent = new OobeAgent();
            VantageAutoLaunchAgent agent = new VantageAutoLaunchAgent(machineInfoProvider, versionAgent, internetStatusProvider, settingProvider, oobeAgent, adPolicyProvider);
            await agent.AutoLaunchVantage();
        }

        private async Task<bool> NewFeatureAutoLaunchAsync()
        {
            var sqmHypothesisAgent = new HypothesisHelper();
            IRegistryAgent registryAgent = new AutoLaunchRegistryAgent();
            IVersionProvider versionAgent = new VantageVersionProvider();
            IInternetStatusProvider internetStatusProvider = new InternetStatusProvider();
            IWelcomeStatusAgent welcomeStatusAgent = new WelcomeStatusAgent();
            IMachineInfoProvider machineInfoProvider = new MachineRelatedInfoAgent();
            IOobeAgent oobeAgent = new OobeAgent();
            var newFeatureAutoLaunchAgent = new NewFeatureAutoLaunchAgent(sqmHypothesisAgent, registryAgent, versionAgent, internetStatusProvider, welcomeStatusAgent, machineInfoProvider, oobeAgent);
            return await newFeatureAutoLaunchAgent.AutoLaunchVantage();
        }

        private void UpdateStartupAutoLaunchRegistry()
        {
            try
            {
                var versionAgent = new VantageVersionProvider();
                IRegistryAgent registryAgent = new AutoLaunchRegistryAgent();
                IWindowsStartupAgent windowsStartupAgent = new WindowsStartupAgent();
                var agent = new VantageStartupAutoLaunchAgent(versionAgent, registryAgent, windowsStartupAgent);
                agent.UpdateStartupRegistryIfNecessary();
            }
            catch (System.Exception ex)
            {
                Logger.Error("Failed to UpdateStartupAutoLaunchRegistry error: " + ex.Message);
            }
        }

        /// <summary>
        /// The request payload is echoed by default, so a failed call returns the original text
        /// together with the error fields. A null result from the agent clears the payload instead.
        /// </summary>
        public Response ResponseSetStartupAutoLaunchToggle(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            response.Payload = payload;
            try
            {
                var request = Serialization<StartupAutoLaunchPayload>.FromJson(payload);

                var versionAgent = new VantageVersionProvider();
                IRegistryAgent registryAgent = new AutoLaunchRegistryAgent();
                IWindowsStartupAgent windowsStartupAgent = new WindowsStartupAgent();
                var agent = new VantageStartupAutoLaunchAgent(versionAgent, registryAgent, windowsStartupAgent);
                var result = agent.SetStartupAutoLaunchToggleValue(request.ToggleValue);
                if (result != null)
                {
                    // result is non-null at this point, so the cast yields the value the agent
                    // reread after writing.
                    var toggleResponse = new StartupAutoLaunchPayload() { ToggleValue = (bool)result };
                    response.Payload = toggleResponse.ToJson();
                }
                else
                {
                    response.Payload = null;
                }
            }
            catch (Exception ex)
            {
                var error = "Failed to SetStartupAutoLaunchToggleValue request: " + payload + ", error: " + ex.Message;
                Logger.Error(error);
                response.ErrorCode = -1;
                response.ErrorDesc = error;
            }

            return response;
        }

        /// <summary>
        /// The incoming payload is only used in the error message. When the toggle state is
        /// undetermined (null), the payload is left unset.
        /// </summary>
        public Response ResponseGetStartupAutoLaunchToggle(string payload, Action<Response> progressCallback = null)
        {
            var response = new Response();
            try
            {
                var versionAgent = new VantageVersionProvider();
                IRegistryAgent registryAgent = new AutoLaunchRegistryAgent();
                IWindowsStartupAgent windowsStartupAgent = new WindowsStartupAgent();
                var agent = new VantageStartupAutoLaunchAgent(versionAgent, registryAgent, windowsStartupAgent);
                var result = agent.GetStartupAutoLaunchToggleValue();
                if (result != null)
                {
                    var toggleResponse = new StartupAutoLaunchPayload() { ToggleValue = (bool)result };
                    response.Payload = toggleResponse.ToJson();
                }
            }
            catch (Exception ex)
            {
                var error = "Failed to ResponseGetStartupAutoLaunchToggle request: " + payload + ", error: " + ex.Message;
                Logger.Error(error);
                response.ErrorCode = -1;
                response.ErrorDesc = error;
            }

            return response;
        }

        /// <summary>
        /// Removes both the stored preference and the Windows startup entry. Any failure is logged.
        /// </summary>
        public void ResponseVantageUninstall()
        {
            try
            {
                var versionAgent = new VantageVersionProvider();
                IRegistryAgent registryAgent = new AutoLaunchRegistryAgent();
                IWindowsStartupAgent windowsStartupAgent = new WindowsStartupAgent();
                var agent = new VantageStartupAutoLaunchAgent(versionAgent, registryAgent, windowsStartupAgent);
                agent.DeleteStartupAutoLaunchToggleValue();
            }
            catch (System.Exception ex)
            {
                Logger.Error("Failed to DeleteStartupAutoLaunchToggleValue error: " + ex.Message);
            }
        }
    }
}
