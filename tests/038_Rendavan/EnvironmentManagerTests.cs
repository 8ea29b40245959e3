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
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Preferences))
            {
                key.SetValue("SelectionServer", "http://127.0.0.1:1/catalog");
                key.SetValue("HTTPSPackageRetryLimit", "7");
                key.SetValue("OptionalDriver", "YES");
            }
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
                Registry.LocalMachine.DeleteSubKeyTree(Preferences, false);
                EnvironmentManager.Instance.closeEM();
            }
        }
    }
}
