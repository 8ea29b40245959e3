using Rendavan.Gur;
using Xunit;

namespace Tests.Rendavan
{
    public class LevelVersionParserTests
    {
        // The caret forms used by CleanUpProcess and PackageDescriminatorProcess: "a^" is a floor,
        // "^b" a ceiling, "a^b" a range, a plain version only itself.
        [Theory]
        [InlineData("1.2.3^", "1.10.0", true)]
        [InlineData("1.2.3^", "1.2.2", false)]
        [InlineData("^1.2.3", "1.2.3", true)]
        [InlineData("^1.2.3", "1.3", false)]
        [InlineData("2.01.2 ^ 2.643", "2.100", true)]
        [InlineData("1.2", "1.2.0", false)]
        public void ParseVersionAppliesCaretBounds(string pattern, string value, bool expected)
        {
            Assert.Equal(expected, LevelVersionParser.parseVersion(pattern, value));
        }

        [Theory]
        [InlineData("N1ET*", "n1et52ww", true)]
        [InlineData("*52WW", "N1ET52WW", true)]
        [InlineData("win10*", "win10.sp1", true)]
        [InlineData("win10*", "win100", false)]
        [InlineData("1.2.*", "1.3.0", false)]
        public void ParseLevelMatchesWildcards(string pattern, string value, bool expected)
        {
            Assert.Equal(expected, LevelVersionParser.parseLevel(pattern, value));
        }
    }
}
