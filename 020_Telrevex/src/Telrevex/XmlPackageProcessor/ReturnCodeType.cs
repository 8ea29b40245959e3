/*
 * Return-code kinds numbered implicitly from 0; rc (1) and RC (5) are distinct values.
 */
namespace Telrevex.XmlPackageProcessor
{
    public enum ReturnCodeType
    {
        nulltype,
        rc,
        rcfailure,
        Return,
        ReturnFail,
        RC,
        RCFAILURE
    }
}
