/*
 * Defines result codes as numeric strings from "0" to "8". They follow the same order as the first
 * nine members of ToolResultsType, INVALID through UNKNOWN.
 */
namespace NormeVik.Core.Constants
{
    public static class TestResultConstants
    {
        public static readonly string INVALID = "0";
        public static readonly string PASSED = "1";
        public static readonly string WARNING = "2";
        public static readonly string FAILED = "3";
        public static readonly string NOT_SUPPORTED = "4";
        public static readonly string CANCELED = "5";
        public static readonly string NOT_IMPLEMENTED = "6";
        public static readonly string NOT_EXECUTED = "7";
        public static readonly string UNKNOWN = "8";
    }
}
