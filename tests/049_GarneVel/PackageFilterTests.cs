using System;
using Evritra.Modern.Contracts.SystemOptimization.SystemUpdate;
using GarneVel.SystemUpdateAddin.Cmd;
using Telrevex.XmlPackageProcessor;
using Xunit;

namespace Tests.GarneVel
{
    public class PackageFilterTests
    {
        private static UpdateInformation Driver(string id) =>
            // Filled as the agent fills it: the engine's enum names.
            new UpdateInformation { PackageID = id, PackageType = PackageType.Driver.ToString(), PackageRebootType = RebootType.RebootRequested.ToString() };

        [Fact]
        public void AutoUpdateFilterTakesIncludedTypesAndDropsExcluded()
        {
            var request = new AutoUpdateRequest { PackageType = new[] { 2 }, RebootType = new[] { 3 }, Exclude = new[] { "B" } };

            Assert.True(Driver("a").IsRequestedPackage(request));
            Assert.False(Driver("b").IsRequestedPackage(request));
            Assert.False(Driver("a").IsRequestedPackage(new AutoUpdateRequest { PackageType = new[] { 3 } }));
            Assert.False(Driver("a").IsRequestedPackage(new AutoUpdateRequest { Include = new[] { "C" } }));
        }

        [Fact]
        public void AutoUpdateFilterRefusesMissingRequest()
        {
            Assert.Throws<Exception>(() => Driver("a").IsRequestedPackage(null));
        }
    }
}
