using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Evritra.VantageService.Utilities.Contract;
using GarneVel.Addin;
using Newtonsoft.Json.Linq;
using SelveZo.Entry;
using SelveZo.SystemUtil;
using Xunit;

namespace Tests.SelveZo
{
    /// <summary>
    /// The BIOS assistant add-in loaded through MEF by its Name, as the host loads it. The BIOS utility
    /// and GPU libraries are the native stand-ins (a machine with the BIOS functions); there is no
    /// firmware WMI, so those answers are the code's own fallbacks.
    /// </summary>
    public class SelveZoAddinTests
    {
        private readonly IAddin _addin = new CompositionContainer(new AssemblyCatalog(typeof(AddinEntry).Assembly))
            .GetExportedValues<IAddin>().Single(a => a.Name == "SelveZo");

        private Response Call(string command, string payload = "{}")
        {
            return _addin.HandleRequest(new Request { Contract = "Bios.Assistant", Command = command, Payload = payload }, r => { });
        }

        private static string TempFile(byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".png");
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void GetSupportFunction_LogoDIYFromTheInterfaceVersion()
        {
            var payload = JObject.Parse(Call("Get-SupportFunction").Payload);

            Assert.True((bool)payload["biosAssistant"]);
            Assert.True((bool)payload["logoDIY"]);
        }

        [Fact]
        public void GetDeviceSpec_ParsesTheProcessorMemoryAndDisk()
        {
            var payload = JObject.Parse(Call("Get-DeviceSpec").Payload);

            Assert.Equal(new[] { "CPU", "Memory", "Storage" }, payload["currentSpecList"].Select(s => (string)s["type"]));
            Assert.Equal(payload["currentSpecList"].ToString(), payload["orgSpecList"].ToString());
        }

        [Fact]
        public void GetHardwareInfo_AnswersTheFirmwareVersions()
        {
            var payload = JObject.Parse(Call("Get-HardwareInfo").Payload);

            Assert.Equal("", (string)payload["amdPspVersion"]);
        }

        [Fact]
        public void SetSetupUtility_IsTakenByTheFirmware()
        {
            Assert.True((bool)JObject.Parse(Call("Set-SetupUtility").Payload)["result"]);
        }

        [Fact]
        public void GetGPUProcessInfo_ListsTheProcessesOnTheGraphicsDevice()
        {
            var payload = JObject.Parse(Call("Get-GPUProcessInfo").Payload);

            Assert.All(payload["processList"], p => Assert.True(int.TryParse((string)p["pid"], out _)));
        }

        [Fact]
        public void SetKillProcess_EndsTheGivenProcesses()
        {
            var sleeper = System.Diagnostics.Process.Start("sleep", "30");
            Call("Set-KillProcess", "{\"processList\":[{\"pid\":\"" + sleeper.Id + "\"}]}");

            Assert.True(sleeper.WaitForExit(5000));
        }

        [Fact]
        public void DoRecoveryLogo_EFIPartitionNotMounted_ReportsTheFailure()
        {
            Assert.False((bool)JObject.Parse(Call("Do-RecoveryLogo").Payload)["result"]);
        }

        [Fact]
        public void GetDDSCapbility_AnswersTheLibrarysCapability()
        {
            Assert.True((bool)JObject.Parse(Call("Get-DDSCapbility").Payload)["isSupported"]);
        }

        [Fact]
        public void SetShowDDS_IsShown()
        {
            Assert.True((bool)JObject.Parse(Call("Set-ShowDDS").Payload)["result"]);
        }

        [Fact]
        public void SetLogoDIY_MissingFile_ReportsFileNotExist()
        {
            var payload = JObject.Parse(Call("Set-LogoDIY", "{\"logoFilePath\":\"/no/such/logo.png\",\"fileHash\":\"00\"}").Payload);

            Assert.False((bool)payload["result"]);
            Assert.Equal((int)LogoSettingError.FileNotExist, (int)payload["errorCode"]);
        }

        [Fact]
        public void SetLogoDIY_FileChangedSinceSelection_ReportsSelectedFileChanged()
        {
            string path = TempFile(new byte[] { 1, 2, 3 });
            var payload = JObject.Parse(Call("Set-LogoDIY", new JObject { ["logoFilePath"] = path, ["fileHash"] = "ABCD" }.ToString()).Payload);

            Assert.Equal((int)LogoSettingError.SelectedFileChanged, (int)payload["errorCode"]);
        }

        [Fact]
        public void SetLogoDIY_EFIPartitionNotMounted_ReportsTheFailure()
        {
            // A real 1x1 PNG; there is no mountvol here, so the EFI partition is never mounted.
            byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGNgAAAAAgABSK+kcQAAAABJRU5ErkJggg==");
            string hash = BitConverter.ToString(SHA256.Create().ComputeHash(png)).Replace("-", "");
            var payload = JObject.Parse(Call("Set-LogoDIY", new JObject { ["logoFilePath"] = TempFile(png), ["defaultWidth"] = 1920, ["defaultHeight"] = 1080, ["fileHash"] = hash }.ToString()).Payload);

            Assert.False((bool)payload["result"]);
            Assert.Equal((int)LogoSettingError.OtherException, (int)payload["errorCode"]);
        }

        [Fact]
        public void UnknownCommand_Answers404()
        {
            Assert.Equal(404, Call("Get-Nothing").ErrorCode);
        }

        [Fact]
        public void GetSHA256_HashesTheFileAsUpperHex()
        {
            byte[] content = { 0x89, 0x50, 0x4E, 0x47 };
            string path = TempFile(content);
            string expected = BitConverter.ToString(SHA256.Create().ComputeHash(content)).Replace("-", "");

            Assert.Equal(expected, CommonUtils.ConvertByte2Hex(CommonUtils.GetSHA256(path)));
        }

        [Fact]
        public void CheckImageExt_ReadsTypeFromFirstBytes()
        {
            string ext = null;
            Assert.True(CommonUtils.CheckImageExt(TempFile(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), ref ext));
            Assert.Equal(".png", ext);
            Assert.False(CommonUtils.CheckImageExt(TempFile(new byte[] { 0x41, 0x42 }), ref ext));
        }
    }
}
