using System;
using NormeVik.Core.LSCWrapper;
using NormeVik.Core.Utils;
using Xunit;

namespace Tests.NormeVikCore
{
    public class TestIdTests
    {
        /// <summary>A test id names the engine's module, group and test; anything else is refused.</summary>
        [Fact]
        public void FromTestId_ReadsPartsAndRefusesOtherText()
        {
            var info = TestInformation.FromTestId("TEST_CPU_TEST:::2.2.7:::ct:::1");
            Assert.Equal(("TEST_CPU_TEST", "2", "2", "7", "ct"), (info.Name, info.ModuleId, info.DiagnosticId, info.Id, info.ShortParameter));
            Assert.Throws<ArgumentException>(() => TestInformation.FromTestId("TEST_CPU_TEST"));
        }

        /// <summary>Payloads sent over several lines are read as one line.</summary>
        [Fact]
        public void TrimLineBreak_JoinsLines()
        {
            Assert.Equal("{\"a\": 1}", "{\r\n\"a\": 1\n}".TrimLineBreak());
        }
    }
}
