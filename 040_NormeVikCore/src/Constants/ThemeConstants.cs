/*
 * The two theme values, light and dark, as lowercase strings.
 */
namespace NormeVik.Core.Constants
{
    public static class ThemeConstants
    {
        public static readonly string LIGHT = "light";
        public static readonly string DARK = "dark";
    }
}
