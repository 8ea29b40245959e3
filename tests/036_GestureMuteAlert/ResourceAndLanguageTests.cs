using System.Globalization;
using GestureMuteAlert.Utils;
using Microsoft.Win32;
using Xunit;

namespace Tests.GestureMuteAlert
{
    public class ResourceAndLanguageTests
    {
        // The windows bind their texts through LocalizedStrings; Refresh re-reads every binding.
        [Fact]
        public void LocalizedStrings_GiveTheWindowTexts()
        {
            var strings = new LocalizedStrings("MainWindow");
            string changed = null;
            strings.PropertyChanged += (s, e) => changed = e.PropertyName;
            strings.Refresh(new CultureInfo("en-US"));
            Assert.Equal(string.Empty, changed);
            Assert.Equal("Your microphone is muted", strings["Mic_Mute_Text"]);
            Assert.Null(strings["NoSuchKey"]);
        }

        // A language change under User Profile is answered with the first preferred language.
        [Fact]
        public void PreferredUILanguage_IsTheFirstOfTheUserProfileList()
        {
            using (var key = Registry.CurrentUser.CreateSubKey(@"Control Panel\International\User Profile"))
            {
                var old = key.GetValue("Languages");
                try
                {
                    key.SetValue("Languages", new[] { "fr-FR", "en-US" }, RegistryValueKind.MultiString);
                    Assert.Equal("fr-FR", Preferrence.GetPreferredUILanguage());
                    key.SetValue("Languages", "fr-FR");
                    Assert.Null(Preferrence.GetPreferredUILanguage());
                }
                finally
                {
                    if (old == null) key.DeleteValue("Languages", false); else key.SetValue("Languages", old, RegistryValueKind.MultiString);
                }
            }
        }
    }
}
