using System.Collections.Generic;
using System.Globalization;

// Stand-in for the Windows Runtime Windows.System.UserProfile.GlobalizationPreferences (user language and home
// region): answered from this process's culture settings.
namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        public static IReadOnlyList<string> Languages => new List<string> { CultureInfo.CurrentUICulture.Name };

        public static string HomeGeographicRegion => RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }
}
