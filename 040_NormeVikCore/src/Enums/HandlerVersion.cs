/*
 * Handler versions in short and dotted forms, all distinct values with no aliases.
 */
namespace NormeVik.Core.Enums
{
    public enum HandlerVersion
    {
        V1,
        V2,
        V3,
        V4,
        V1_0_0_0,
        V2_0_0_3,
        V3_0_0_0,
        V4_0_0_0
    }
}
