using Microsoft.Win32;
using Rendavan.Gur;
using Xunit;

namespace Tests.Rendavan
{
    public class GurRegistryDetectionTests
    {
        private const string Key = @"Software\RendavanTests\Detect";

        // Registry rules of a package run against the real registry: key exists, value equals,
        // value version matches a caret floor.
        [Fact]
        public void RegistryRulesReadTheRegistry()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
            {
                key.SetValue("Count", 5, RegistryValueKind.DWord);
                key.SetValue("Version", "1.10.0");
            }
            try
            {
                RegistryDetectionMethods rules = new RegistryDetectionMethods();
                string full = @"HKEY_CURRENT_USER\" + Key;

                Assert.True(rules.EvalRegistryKey(new[] { @"HKCU\Software\Missing", full }));
                Assert.False(rules.EvalRegistryKey(@"HKEY_CURRENT_USER\Software\RendavanTests\Missing"));
                Assert.True(rules.EvalRegistryKeyValueByValue(full, "Count", 5));
                Assert.False(rules.EvalRegistryKeyValueByValue(full, "Count", 6));
                Assert.True(rules.EvalRegistryValueByVersion(full, "Version", "1.2.3^"));
                Assert.False(rules.EvalRegistryValueByVersion(full, "Missing", "1.2.3^"));
                Assert.Equal("1.10.0", RegistryDetectionMethods.GetRegistryValueAsString(RegistryDetectionMethods.getOpenKey(full), RegistryDetectionMethods.getKeyLocation(full), "Version"));
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\RendavanTests", false);
            }
        }
    }
}
