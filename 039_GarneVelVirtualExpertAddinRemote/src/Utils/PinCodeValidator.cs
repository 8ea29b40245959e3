/*
 * Accepts a PIN only if it is exactly nine digit characters, reporting length and content errors
 * separately.
 */
using System.Text.RegularExpressions;
using GarneVel.VirtualExpertAddin.Common;

namespace GarneVel.VirtualExpertAddin.RemoteDesktop.Utils
{
    static class PinCodeValidator
    {
        public static ErrorCode ValidatePin(string pin)
        {
            // Null or wrong length gives PinLengthError ("12345678"); nine characters with a
            // non-digit give PinRuleError ("12345678a").
            if (pin?.Length != 9)
            {
                return ErrorCode.PinLengthError;
            }

            return Regex.IsMatch(pin, @"^\d{9}$") ? ErrorCode.WrapperSuccess : ErrorCode.PinRuleError;
        }
    }
}
