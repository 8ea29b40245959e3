using System;
using System.Collections.Generic;
using System.IO;
using GarneVel.ConfigService.ConfigService.Algorithm;
using GarneVel.ConfigService.ConfigService.Entity;
using Xunit;

namespace Tests.GarneVelConfigServiceConfigServi
{
    public class ComponentsSelectorTests
    {
        static ComponentsSelectorTests()
        {
            UpdateCandidateManager.CacheFile = Path.Combine(Path.GetTempPath(), "009-tests-candidates.json");
            File.Delete(UpdateCandidateManager.CacheFile);
        }

        private static AbRollOutComponent Offer(string version, float? percent, bool rollback = false)
        {
            return new AbRollOutComponent { Name = "Shell", Version = version, Filter = "f", Percent = percent, IsRollback = rollback };
        }

        // The bottom of each stack is the first element.
        private static AbRollOutComponent Select(string appId, params AbRollOutComponent[] offers)
        {
            var picks = new ComponentsSelector(appId).Select(new Dictionary<string, Stack<AbRollOutComponent>>
            {
                ["Shell"] = new Stack<AbRollOutComponent>(offers)
            });
            return picks["Shell"];
        }

        [Fact]
        public void PicksTheTopOfTheStackAtFullRollOut()
        {
            Assert.Equal("2.0", Select(Guid.NewGuid().ToString(), Offer("1.0", 100), Offer("2.0", null)).Version);
        }

        [Fact]
        public void FallsBackToVersionZeroWhenNothingIsPicked()
        {
            var pick = Select(Guid.NewGuid().ToString(), Offer("1.0", 0));

            Assert.Equal("0.0.0.0", pick.Version);
            Assert.Equal("Shell", pick.Name);
        }

        [Fact]
        public void SkipsAPartialRollback()
        {
            Assert.Equal("1.0", Select(Guid.NewGuid().ToString(), Offer("1.0", 100), Offer("0.9", 50, rollback: true)).Version);
        }

        [Fact]
        public void KeepsAnEarlierPickPerAppIdWhenThePercentDrops()
        {
            var appId = Guid.NewGuid().ToString();
            Select(appId, Offer("2.0", 100));

            Assert.Equal("2.0", Select(appId, Offer("2.0", 0)).Version);
            Assert.Equal("0.0.0.0", Select(Guid.NewGuid().ToString(), Offer("2.0", 0)).Version);
        }

        [Fact]
        public void KeepsAPickedDeviceWhenThePercentRises()
        {
            string appId;
            do
            {
                appId = Guid.NewGuid().ToString();
            }
            while (Select(appId, Offer("2.0", 50)).Version != "2.0");

            // Redrawn, it would stay in with a chance of 0.001 / 49.999.
            Assert.Equal("2.0", Select(appId, Offer("2.0", 50.001f)).Version);
        }

        [Fact]
        public void ForgetsADrawThatWasNotReached()
        {
            var appId = Guid.NewGuid().ToString();
            Select(appId, Offer("2.0", 100));
            Select(appId, Offer("2.0", 0), Offer("3.0", 100));

            Assert.Equal("0.0.0.0", Select(appId, Offer("2.0", 0)).Version);
        }
    }
}
