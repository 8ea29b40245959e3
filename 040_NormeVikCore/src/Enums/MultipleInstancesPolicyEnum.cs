/*
 * Four instance policies, numbered 0 to 3 from Parallel to StopExisting.
 */
namespace NormeVik.Core.Enums
{
    public enum MultipleInstancesPolicyEnum
    {
        Parallel,
        Queue,
        IgnoreNew,
        StopExisting
    }
}
