using Microsoft.Win32;
using Rendavan.Environment;
using Xunit;

namespace Tests.Rendavan
{
    [Collection("Rendavan engine")]
    public class EnvironmentManagerTests
    {
        private const string Preferences = @"SOFTWARE\Evritra\System Update\Preferences";

        // Settings come from the Preferences key; closeEM makes the next instance read them again.
        [Fact]
        public void SettingsAreReadFromThePreferencesKey()
        {
            FoundRegistryValues found = new FoundRegistryValues();
            found.Set(Registry.LocalMachine, Preferences, "SelectionServer", "http://127.0.0.1:1/catalog");
            found.Set(Registry.LocalMachine, Preferences, "HTTPSPackageRetryLimit", "7");
            found.Set(Registry.LocalMachine, Preferences, "OptionalDriver", "YES");
            try
            {
                EnvironmentManager.Instance.closeEM();
                EnvironmentManager em = EnvironmentManager.Instance;

                Assert.Equal("http://127.0.0.1:1/catalog", em.SelectionServer);
                Assert.Equal(7, em.HTTPSPackageRetryLimit);
                Assert.True(em.OptionalDriverChecked(false));
                // Unset: optional updates of the automatic run stay out, critical ones go in.
                Assert.False(em.OptionalDriverChecked(true));
                Assert.True(em.CriticalDriverChecked(true));
            }
            finally
            {
                found.Dispose();
                EnvironmentManager.Instance.closeEM();
            }
        }
    }
}
