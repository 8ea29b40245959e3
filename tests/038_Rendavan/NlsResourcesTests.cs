using Rendavan.Environment;
using Rendavan.Nls;
using Xunit;

namespace Tests.Rendavan
{
    [Collection("Rendavan engine")]
    public class NlsResourcesTests
    {
        // The strings job: the language is chosen among the translated folders shipped beside the
        // engine, and a string missing from the translation comes from the untranslated file.
        [Fact]
        public void LanguageAndStringsAreLoaded()
        {
            NlsResources nls = NlsResources.Instance;

            Assert.Equal("EN", nls.ActiveLanguage);
            Assert.Equal("EN", EnvironmentManager.Instance.ActiveLanguage);
            Assert.Equal("System Update", nls.TranslatedStrings["Title"]);
            Assert.Equal("Evritra", nls.TranslatedStrings["Brand"]);
            Assert.Null(nls.TranslatedStrings["Missing"]);
        }
    }
}
