namespace NormeVik.Engine.Utils
{
    using System;
    using System.Security;
    using Evritra.VantageService.Utilities.LogUtil;

    /// <summary>
    /// Class to perform diverse file conversion operations.
    /// </summary>
    internal class ConversionUtils
    {
        /// <summary>
        /// Converts the given string of hex into its byte[] representation.
        /// </summary>
        /// <param name="hexString">the hex string to be converted.</param>
        /// <returns>The byte[] representation of the given hex string.</returns>
        public static byte[] HexStringToByteArray(string hexString)
        {
            var numberOfChars = hexString.Length;

            // For an odd length the array is sized before the check, but it is never returned
            // because the check below throws first.
            var returnBytes = new byte[numberOfChars / 2];
            // An odd count cannot pair into bytes; rejecting it keeps Substring(i, 2) from running
            // past the end on the last char.
            if (numberOfChars % 2 != 0)
            {
                Logger.Log(Logger.Level.Error, "[HexStringToByteArray] Invalid hex string detected");
                throw new SecurityException("Invalid hex string detected");
            }

            for (var i = 0; i < numberOfChars; i += 2)
            {
                // Each pair of chars is parsed as base 16, e.g. "1F" gives 31; a non-hex char
                // makes Convert.ToByte throw a FormatException.
                returnBytes[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
            }

            return returnBytes;
        }
    }
}
