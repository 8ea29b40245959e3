using System.IO;
using GarneVel.Installer;
using Evritra.VantageService.Utilities.RegistryUtil;
using Xunit;

namespace Tests.GarneVelInstaller
{
    public class VantageStartupAutoLaunchAgentTests
    {
        private readonly RegistryHelper registry = new RegistryHelper();

        private string RunValue() => registry.QueryValue(VantageStartupAutoLaunchAgent.WindowsStartupKey, VantageStartupAutoLaunchAgent.VantageStartupName, true);

        [Fact]
        public void UpdateRewritesAnExistingEntryToTheLauncherBesideTheLibrary()
        {
            string old = RunValue();
            try
            {
                registry.DeleteValue(VantageStartupAutoLaunchAgent.WindowsStartupKey, VantageStartupAutoLaunchAgent.VantageStartupName, true);
                new VantageStartupAutoLaunchAgent().UpdateGarneVelStartupValue();
                Assert.Null(RunValue());

                registry.WriteValue(VantageStartupAutoLaunchAgent.WindowsStartupKey, VantageStartupAutoLaunchAgent.VantageStartupName, "C:\\old\\GarneVel.exe", true);
                new VantageStartupAutoLaunchAgent().UpdateGarneVelStartupValue();
                Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(VantageStartupAutoLaunchAgent).Assembly.Location), "GarneVel.exe"), RunValue());
            }
            finally
            {
                Restore(old);
            }
        }

        [Fact]
        public void CleanDeletesTheEntryWhenTheCompanionPackageIsNotInstalled()
        {
            string old = RunValue();
            try
            {
                registry.WriteValue(VantageStartupAutoLaunchAgent.WindowsStartupKey, VantageStartupAutoLaunchAgent.VantageStartupName, "C:\\old\\GarneVel.exe", true);
                new VantageStartupAutoLaunchAgent().CleanStartupRegistryIfVantageUninstalled();
                Assert.Null(RunValue());
            }
            finally
            {
                Restore(old);
            }
        }

        private void Restore(string old)
        {
            if (old == null)
                registry.DeleteValue(VantageStartupAutoLaunchAgent.WindowsStartupKey, VantageStartupAutoLaunchAgent.VantageStartupName, true);
            else
                registry.WriteValue(VantageStartupAutoLaunchAgent.WindowsStartupKey, VantageStartupAutoLaunchAgent.VantageStartupName, old, true);
        }
    }
}
