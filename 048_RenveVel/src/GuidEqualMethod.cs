/*
 * Compares two strings as GUIDs: true only if both parse and hold the same value, so case or
 * format differences still match.
 */
using System;

namespace RenveVel
{
    public static class GuidEqualMethod
    {
        public static bool GuidEquals(this string expected, string input)
        {
            bool isSucceed = false;
            Guid expectedGuid;
            Guid inputGuid;
            if (Guid.TryParse(expected, out expectedGuid) && Guid.TryParse(input, out inputGuid) && expectedGuid == inputGuid)
            {
                isSucceed = true;
            }

            return isSucceed;
        }
    }
}
