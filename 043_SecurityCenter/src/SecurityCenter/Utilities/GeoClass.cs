/*
 * Two geo classes with explicit, non-sequential values: Nation 16 and Region 14.
 */
namespace SecurityCenter.Utilities
{
    internal enum GeoClass
    {
        Nation = 16, // nation/country
        Region = 14, // region
    }
}
