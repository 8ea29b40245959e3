using System.Collections.Generic;
using System.IO;
using Common.telrevex_util;
using Microsoft.Win32;
using Telrevex.Mapping;
using Xunit;

namespace Tests.Telrevex
{
    public class MappingTests
    {
        [Fact]
        public void MappingFileGivesQuestCodesByLanguageAndEgatherOs()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "<Mapping><Languages><Language Code=\"ENU\" Quest=\"EN\" LPS=\"en\"/></Languages>"
                + "<OSs><OS Tvtia=\"Windows 10 Pro\" Quest=\"WIN10\" PCDPackSpec=\"WIN10\"/></OSs></Mapping>");
            MappingParser mapping = new MappingParser(path);

            Assert.Equal("en", mapping.Languages["enu"].LPS);
            Assert.Equal("WIN10", mapping.OSs[new OSeGatherer { OSTvtia = "windows 10 pro " }].OSQuest);
            Assert.Throws<KeyNotFoundException>(() => mapping.OSs[new OSeGatherer { OSTvtia = "Windows 7" }]);
        }

        [Fact]
        public void RegistryContainerReadsValuesAndMissingKeyIsNull()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\TelrevexTests\Intl"))
                key.SetValue("sLanguage", "DEU");
            RegistryContainer container = new SystemContextRegistrySystem().LoadContainer(@"HKEY_CURRENT_USER\Software\TelrevexTests\Intl");

            Assert.Equal("DEU", container.GetValue("sLanguage").GetValueAsString());
            Assert.Null(container.GetValue("none"));
            Assert.False(SystemContextRegistrySystemManager.IsKeyPathExsit(@"HKEY_CURRENT_USER\Software\TelrevexTests\Missing"));
        }
    }
}
