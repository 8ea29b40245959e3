using Evritra.VantageService.Utilities.LogUtil;
using TalviRio.AutoLaunch.Service;
using TalviRio.AutoLaunch.Model;
using TalviRio.Utilities;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.ComponentModel.Composition;
using System.Net.NetworkInformation;

namespace TalviRio.AutoLaunch
{
    /// <summary>
    /// Class used to determine when to auto launch Vantage. 
    /// </summary>
    public class NewFeatureAutoLaunchAgent : AutoLaunchAgentBase
    {
        /// <summary>
        /// New feature version setting key for NewFeatureAutoLaunchAgent.
        /// </summary>
        private readonly string NewFeatureVersionHypothesisKey = "NewFeatureAutoLaunchSettings";

        /// <summary>
        /// Last run new feature version setting key for NewFeatureAutoLaunchAgent.
        /// </summary>
        private readonly string LastRunVersionSettingKey = "LastRunNewFeatureVersion";

        /// <summary>
        /// Url protocol used to launch Vantage
        /// </summary>
        private readonly string VantageProtocal = "evritra-vantage3:PARAM?launchMode=NewFeatureAutoLaunch";

        /// <summary>
        /// Hypothesis setting for new feature version
        /// </summary>
        private string newFeatureVersionFromHypothesis;

        /// <summary>
        /// Version service used by NewFeatureAutoLaunchAgent
        /// </summary>
        private IVersionProvider versionAgent;
        private IHypothesisHelper hypothesisHelper;
        private IRegistryAgent registryAgent;

        /// <summary>
        /// internet status provider
        /// </summary>
        private IInternetStatusProvider internetStatusProvider;
        private IWelcomeStatusAgent welcomeStatusAgent;                

        /// <summary>
        /// Constructor used to initialize new feature auto launch agent.
        /// </summary>
        /// <param name="hypothesisHelper">Hypothesis service imported from global container</param>
        /// <param name="registryAgent"> Registry service imported from global container</param>
        /// <param name="versionAgent">Version service imported from global container</param>
        /// <param name="internetStatusProvider">Internet status service imported from global container</param>
        public NewFeatureAutoLaunchAgent(IHypothesisHelper hypothesisHelper, IRegistryAgent registryAgent, IVersionProvider versionAgent, IInternetStatusProvider internetStatusProvider, IWelcomeStatusAgent welcomeStatusAgent, IMachineInfoProvider machineInfoProvider, IOobeAgent oobeAgent)
        {
            this.hypothesisHelper = hypothesisHelper;
            this.registryAgent = registryAgent;
            this.versionAgent = versionAgent;
            this.internetStatusProvider = internetStatusProvider;
            this.welcomeStatusAgent = welcomeStatusAgent;
            this.machineInfoAgent = machineInfoProvider;
            this.oobeAgent = oobeAgent;
        }

        /// <summary>
        /// Auto launches Vantage once for each new feature version from Hypothesis,
        /// when outside the OOBE quiet hour and the internet is available.
        /// The last launched new feature version is persisted to the registry rather than in Hypothesis,
        /// as a feature setting may be removed from Hypothesis by a later update.
        /// </summary>
        /// <returns>whether Vantage is auto launched or not</returns>
        public Task<bool> AutoLaunchVantage()
        {
            bool result = false;
            try
            {
                // The checks short-circuit left to right, so the rollout and registry checks run
                // only after the quiet-hour and internet checks pass.
                if (!IsWithinOobeOneHour() && IsInternetAvailable() && NewFeatureAutoLaunchNeeded())
                {
                    result = LaunchVantage();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("AutoLaunchVantage failed with exception: " + ex.Message);
            }
            // The work runs synchronously. The Task is returned already completed.
            return Task.FromResult<bool>(result);
        }

        /// <summary>
        /// Check whether NewFeatureAutoLaunch is needed.
        /// </summary>
        /// <returns>whether NewFeatureAutoLaunch is needed or not </returns>
        private bool NewFeatureAutoLaunchNeeded()
        {
            bool result = false;
            try
            {
                string newFeatureVersionSettings = GetHypothesisSettingOfNewFeature();
                string lastRunVersion = GetLastRunVersionOfNewFeature();
                // Reset on every evaluation. LaunchVantage later persists this field, so a stale
                // value from an earlier call can never be written.
                newFeatureVersionFromHypothesis = string.Empty;
                int rateNumerator = 0;
                int rateDenominator = 0;
                string welcomeVersion = string.Empty;

                if (!string.IsNullOrEmpty(newFeatureVersionSettings))
                {
                    // The setting has the form version_numerator_denominator[_welcomeVersion], for
                    // example "2.1_1_10_3.0". Fewer than three parts throws, and that is caught
                    // below as "not needed".
                    string[] ruleSettings = newFeatureVersionSettings.Split(new char[] { '_' });
                    newFeatureVersionFromHypothesis = ruleSettings[0];
                    // Int16.Parse rejects values outside -32768..32767, so a larger rate also ends
                    // in the catch, giving no launch.
                    rateNumerator = Int16.Parse(ruleSettings[1]);
                    rateDenominator = Int16.Parse(ruleSettings[2]);
                    welcomeVersion = ruleSettings.Length > 3 ? ruleSettings[3] : string.Empty;
                }

                // All three conditions must hold. A missing setting leaves the version empty and
                // the rate at 0/0, so the result is false.
                result = NeedAutoLaunchByNewFeatureVersion(newFeatureVersionFromHypothesis, lastRunVersion) && NeedAutoLaunchForRate(rateNumerator, rateDenominator) && NeedAutoLaunchForWelcomeStatus(welcomeVersion);
                if (!result)
                {
                    Logger.Log(Logger.Level.Info, "Vantage won't be auto launched for new feature not needed.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("NewFeatureAutoLaunchNeeded failed with exception: " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Checks whether vantage auto launch is needed by version.
        /// </summary>
        /// <param name="newFeatureVersion">the newFeatureVersion to be checked</param>
        /// <param name="lastRunNewFeatureVersion">the new feature version in Vantage registry of the last launch</param>
        /// <returns>whether needed by version or not</returns>
        private bool NeedAutoLaunchByNewFeatureVersion(string newFeatureVersion, string lastRunNewFeatureVersion)
        {
            bool result = false;
            if (!String.IsNullOrEmpty(newFeatureVersion))
            {
                // No version recorded yet means this is the first feature rollout on this machine,
                // so a launch is needed.
                if (string.IsNullOrEmpty(lastRunNewFeatureVersion))
                {
                    result = true;
                }
                else if (!String.IsNullOrEmpty(lastRunNewFeatureVersion))
                {
                    // Launches only for a strictly newer version. An equal version means this
                    // feature was already shown. A malformed version string throws, and that is
                    // caught by the caller.
                    result = new Version(newFeatureVersion) > new Version(lastRunNewFeatureVersion);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks whether vantage auto launch is needed by rate.
        /// </summary>
        /// <param name="rateNumerator">the numerator of the rate</param>
        /// <param name="rateDenominator">the denominator of the rate</param>
        /// <returns>whether is needed by rate or not</returns>
        private bool NeedAutoLaunchForRate(int rateNumerator, int rateDenominator)
        {
            bool result = false;
            // A zero or negative numerator or denominator disables the rollout entirely.
            if (rateNumerator > 0 && rateDenominator > 0)
            {
                //map the uuid to 1..rateDenominator
                int rate = (Math.Abs(Guid.Parse(UuidAgent.Uuid).GetHashCode()) % rateDenominator) + 1;
                result = rate <= rateNumerator;
            }
            // The interpolated string contains a literal "$" before the value.
            Logger.Info($"NewFeatureAutoLaunch Needed for Rate? ${result}");
            return result;
        }

        /// <summary>
        /// Check whether ooobe welcome page has showed (NewUi Welcome)
        /// Check whether Welcome status for NewUi has been showed
        /// </summary>
        /// <returns>
        /// whether welcome status has been showed, including skipped
        /// </returns>
        private bool CheckNewUiWelcomeShowed()
        {
            bool NewUiWelcomeShowed = false;
            try
            {
                // A missing value gives a null string. Deserializing that (or failing) leaves the
                // status as "not shown".
                string welcomeStatusStr = registryAgent.GetValue("WelcomeStatus")?.ToString();
                NewUiWelcomeShowed = Evritra.VantageService.Utilities.SerializeUtil.Serialization<NewUiWelcomeStatus>.FromJson(welcomeStatusStr)?.Showed ?? false;
            }
            catch (Exception ex)
            {
                Logger.Info("CheckNewUiWelcomeShowed failed for exception: " + ex.Message);
            }
            return NewUiWelcomeShowed;
        }

        /// <summary>
        /// Checks whether vantage auto launch is needed by welcome version.
        /// </summary>
        /// <param name="welcomeVersion">the tutorial version from settings</param>
        /// <returns>whether is needed for the welcome status or not</returns>
        private bool NeedAutoLaunchForWelcomeStatus(string welcomeVersion)
        {
            bool needAutoLaunchByWelcomeStatus = false;

            string historyWelcomeTutorialVersion = welcomeStatusAgent.GetWelcomeTutorialVersion();

            // When either version is unknown, this check does not block the launch.
            if (String.IsNullOrEmpty(welcomeVersion) || String.IsNullOrEmpty(historyWelcomeTutorialVersion))
            {
                needAutoLaunchByWelcomeStatus = true;
            }
            else
            {
                needAutoLaunchByWelcomeStatus = new Version(welcomeVersion) > new Version(historyWelcomeTutorialVersion);
            }
            //if welcome status has already been showed, do not launch Vantage
            bool newUiWelcomeStatus = CheckNewUiWelcomeShowed();
            // The "already shown" override applies only when the setting names a welcome version.
            // Without one, the welcome page state is ignored.
            if (!String.IsNullOrEmpty(welcomeVersion) && newUiWelcomeStatus)
            {
                needAutoLaunchByWelcomeStatus = false;
            }
            Logger.Info($"NewFeatureAutoLaunch Needed for welcome status? ${needAutoLaunchByWelcomeStatus}");

            return needAutoLaunchByWelcomeStatus;
        }

        /// <summary>
        /// Get Hypothesis version for the new feature
        /// </summary>
        /// <returns>Hypothesis version for the new feature</returns>
        private string GetHypothesisSettingOfNewFeature()
        {
            var featureName = NewFeatureVersionHypothesisKey;
            return hypothesisHelper.GetFeatureSetting(featureName);
        }

        /// <summary>
        /// Gets the last run version of new feature stored in the registry. 
        /// </summary>
        /// <returns>the last run version</returns>
        private string GetLastRunVersionOfNewFeature()
        {
            return registryAgent.GetValue(LastRunVersionSettingKey)?.ToString();
        }

        /// <summary>
        /// Save the newFeatureVersionFromHypothesis to registry if we have launched Vantage auto to prevent multi auto launchs. 
        /// </summary>
        /// <param name="newFeatureVersion">NewFeature version</param>
        private void SetLastLaunchedValueOfNewFeature(string newFeatureVersion)
        {
            // Writing this record is what stops the same feature version from launching twice. It
            // is called only after Process.Start succeeds.
            registryAgent.SetValue(LastRunVersionSettingKey, newFeatureVersion);
        }

        /// <summary>
        /// Check the internet status.
        /// </summary>
        /// <returns>whether internet is connected or not</returns>
        private bool IsInternetAvailable()
        {
            bool isInternetAvailable = internetStatusProvider.IsInternetAvailable();
            //Temporary solution to avoid office/classroom environment complexity(No internet available)
            if (!isInternetAvailable)
            {
                Logger.Log(Logger.Level.Info, "Vantage won't be auto launched for internet not available.");
            }
            return isInternetAvailable;
        }

        /// <summary>
        /// Invokes the command to launch Vantage
        /// </summary>
        /// <returns>whether Vantage is auto launched or not</returns>
        private bool LaunchVantage()
        {
            bool result = false;
            try
            {
                if (IsVantageInstalled())
                {
                    string vantageProtocal = VantageProtocal;
                    // Shell execute is required to resolve the URL protocol to its registered
                    // handler. If Start throws, nothing is recorded, so a later run will retry.
                    Process.Start(new ProcessStartInfo
                    {
                        UseShellExecute = true, // Shoud set to true to use OS default browser
                        FileName = vantageProtocal
                    });
                    result = true;

                    // Runs after the launch. If this write throws, the launch has already
                    // happened, but result is still true and the version may be retried.
                    SetLastLaunchedValueOfNewFeature(newFeatureVersionFromHypothesis);
                    versionAgent.SaveLastRunVersion(versionAgent.CurrentInstalledVersion);
                }
                else
                {
                    Logger.Info("Should not trigger Launch as Vantage not installed.");
                }
            }
            catch (Exception e)
            {
                Logger.Error("LaunchVantage failed, error message: " + e.Message);
            }
            return result;
        }
    }
}
