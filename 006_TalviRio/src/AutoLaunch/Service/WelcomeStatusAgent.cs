/*
 * Reads the companion app's WelcomeStatus.json from its package local state folder and returns the
 * welcome tutorial's version, but only once that tutorial is marked done. A missing or empty file,
 * an unfinished tutorial, or any read or JSON error gives an empty string.
 */
using System;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using TalviRio.AutoLaunch.Model;
using TalviRio.AutoLaunch.Service;
using System.IO;

namespace TalviRio.AutoLaunch.Service
{
    public class WelcomeStatusAgent : IWelcomeStatusAgent
    {

        public string GetWelcomeTutorialVersion()
        {
            string version = string.Empty;
            try
            {
                FileInfo fileInfo = new FileInfo(VantageWelcomeStatusPath);
                if (fileInfo.Exists)
                {
                    string welcomeStatus = File.ReadAllText(VantageWelcomeStatusPath);
                    if (!string.IsNullOrEmpty(welcomeStatus))
                    {
                        WelcomeStatus status = Serialization<WelcomeStatus>.FromJson(welcomeStatus);
                        // IsDone is compared with true so that a missing WelcomeTutorial counts as
                        // not done; a done tutorial with no version returns null.
                        if (status != null && status.WelcomeTutorial?.IsDone == true)
                        {
                            version = status.WelcomeTutorial.TutorialVersion;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "WelcomeStatusAgent.GetWelcomeTutorialVersion failed with " + ex.Message);
            }

            return version;
        }

        static string VantageWelcomeStatusPath
        {
            // Points into the same package folder that the version provider uses for AppState.xml.
            get { return @Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages\\E046963F.EvritraCompanion_k1h2ywk1493x8\\LocalState\\WelcomeStatus.json"); }
        }
    }
}
