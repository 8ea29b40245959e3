/*
 * Depth of the scan to run: Quick, Extended or All, numbered 0 to 2.
 */
namespace NormeVik.Core.DataTypes
{
    public enum TestType
    {
        Quick,
        Extended,
        All
    }
}
