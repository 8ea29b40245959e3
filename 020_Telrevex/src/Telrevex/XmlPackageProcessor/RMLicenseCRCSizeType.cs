/*
 * Four states with fixed values from 0 to 3.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum RMLicenseCRCSizeType
    {
        Exist = 0,
        None = 1,
        CRCExist = 2,
        SizeExist = 3
    }
}
