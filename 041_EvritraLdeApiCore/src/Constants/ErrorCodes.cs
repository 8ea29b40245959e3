/*
 * Defines the negative integer error code for a file that has no signature.
 */
namespace Evritra.LdeApi.Core.Constants
{
    public static class ErrorCodes
    {
        public const int FileNotSigned = -2;
    }
}
