/*
 * Priority levels from Highest at 1 to Lowest at 5.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum PackagePriority
    {
        Highest = 1,
        High = 2,
        Middle = 3,
        Low = 4,
        Lowest = 5
    }
}
