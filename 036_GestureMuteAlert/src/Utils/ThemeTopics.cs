/*
 * Maps four theme names to string constants: two color words and two digit strings.
 */
namespace GestureMuteAlert.Utils
{
    public static class ThemeTopics
    {
        public const string Aquatic = "black";
        public const string Desert = "white";
        public const string Dusk = "1";
        public const string NightSky = "2";
    }
}
