using System.IO;
using Rendavan.Environment;
using Rendavan.Nls;
using Xunit;

namespace Tests.Rendavan
{
    [Collection("Rendavan engine")]
    public class NlsResourcesTests
    {
        // The strings job: the language is chosen among the translated folders beside the
        // engine, and a string missing from the translation comes from the untranslated file.
        [Fact]
        public void LanguageAndStringsAreLoaded()
        {
            string resources = Path.Combine(EnvironmentManager.InstallDirectory, "resources");
            Directory.CreateDirectory(Path.Combine(resources, "translated", "EN", "strings"));
            Directory.CreateDirectory(Path.Combine(resources, "noTranslated", "strings"));
            File.WriteAllText(Path.Combine(resources, "translated", "EN", "strings", "TranslatedResources.rpo"), "# strings\nTitle = System Update\n");
            File.WriteAllText(Path.Combine(resources, "noTranslated", "strings", "NoTranslatedResources.rpo"), "Title=untranslated\nBrand=Evritra\n");
            try
            {
                NlsResources nls = NlsResources.Instance;

                Assert.Equal("EN", nls.ActiveLanguage);
                Assert.Equal("EN", EnvironmentManager.Instance.ActiveLanguage);
                Assert.Equal("System Update", nls.TranslatedStrings["Title"]);
                Assert.Equal("Evritra", nls.TranslatedStrings["Brand"]);
                Assert.Null(nls.TranslatedStrings["Missing"]);
            }
            finally
            {
                Directory.Delete(resources, true);
            }
        }
    }
}
