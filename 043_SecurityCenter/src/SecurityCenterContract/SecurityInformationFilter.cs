/*
 * Single-bit values that can be combined with bitwise OR; for example, Ioc | Vpn = 12. All is 255,
 * so it also sets bit 128, above BitLocker.
 */
using System;

namespace SecurityCenterContract
{
    public class SecurityInformationFilter
    {
        public const UInt16 All = 255;
        public const UInt16 Snapshot = 1;
        public const UInt16 AntiVirusAndFirewall = 2;
        public const UInt16 Ioc = 4;
        public const UInt16 Vpn = 8;
        public const UInt16 PasswordManager = 16;
        public const UInt16 WindowsActivation = 32;
        public const UInt16 BitLocker = 64;
    }
}
