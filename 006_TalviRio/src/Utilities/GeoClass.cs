/*
 * Internal enum fixed at 14 and 16, so its default zero names neither member.
 */
namespace TalviRio.Utilities
{
    enum GeoClass
    {
        Region = 14,
        Nation = 16,
    }
}
