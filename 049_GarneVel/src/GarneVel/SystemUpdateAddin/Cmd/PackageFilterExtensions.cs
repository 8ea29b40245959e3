/*
 * Decides whether one UpdateInformation matches an AutoUpdateRequest filter, combining up to four
 * criteria with AND; a null or empty criterion array places no restriction. Package and reboot
 * types arrive as integers, are turned into enum names, and are compared with the update's string
 * fields by exact, case-sensitive match.
 */
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using System;
using System.Linq;
using Telrevex.XmlPackageProcessor;

namespace GarneVel.SystemUpdateAddin.Cmd
{
    public static class PackageFilterExtensions
    {
        public static bool IsRequestedPackage(this UpdateInformation update, AutoUpdateRequest request)
        {
            var result = true;
            if (request == null)
            {
                throw new Exception("request is null");
            }

            if (request.PackageType != null && request.PackageType.Length != 0)
            {
                result = result && update.HasRequestedPackageType(request.PackageType);
            }

            if (request.RebootType != null && request.RebootType.Length != 0)
            {
                result = result && update.HasRequestedRebootType(request.RebootType);
            }

            if (request.Include != null && request.Include.Length != 0)
            {
                // Include is an allow-list: with Include = ["A1"], an update whose PackageID is
                // "a1" passes and any other ID fails.
                result = result && request.Include.Any(packageId =>
                    packageId.Equals(update.PackageID, StringComparison.OrdinalIgnoreCase));
            }

            if (request.Exclude != null && request.Exclude.Length != 0)
            {
                // Exclude drops matching IDs with the same case-insensitive test, and can overrule
                // an Include match.
                result = result && !request.Exclude.Any(packageId =>
                    packageId.Equals(update.PackageID, StringComparison.OrdinalIgnoreCase));
            }

            return result;
        }

        private static bool HasRequestedPackageType(this UpdateInformation update, int[] requestedPackageTypes)
        {
            // A number not defined in PackageType still parses and yields its digits, e.g. 99
            // becomes "99".
            var packageTypes = requestedPackageTypes.Select(x => Enum.Parse(typeof(PackageType), x.ToString()).ToString()).ToArray();

            return Array.FindIndex(packageTypes, x => x == update.PackageType) >= 0;
        }

        private static bool HasRequestedRebootType(this UpdateInformation update, int[] requestedRebootTypes)
        {
            var rebootTypes = requestedRebootTypes.Select(x => Enum.Parse(typeof(RebootType), x.ToString()).ToString()).ToArray();

            return Array.FindIndex(rebootTypes, x => x == update.PackageRebootType) >= 0;
        }
    }
}
