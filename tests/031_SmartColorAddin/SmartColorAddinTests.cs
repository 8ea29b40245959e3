using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json.Linq;
using SmartColorAddin.Entry.Dispatcher;
using Xunit;

namespace Tests.SmartColorAddin
{
    public class SmartColorAddinTests
    {
        private static Response Call(string contract, string command, string payload = "")
        {
            return RequestDispatcher.HandleRequest(new Request { Contract = contract, Command = command, Payload = payload });
        }

        [Fact]
        public void ColorManagerStateIsSetAndReadBack()
        {
            Assert.Equal(0, Call("Vantage.SmartEngineColorManager", "SetColorManagerState", "2").ErrorCode);
            Assert.Equal("2", Call("Vantage.SmartEngineColorManager", "GetColorManagerState").Payload);
        }

        [Fact]
        public void AutoColorWithAcmAbility()
        {
            // ACM.dll's stand-in has the ability, so Auto (5) is taken; a state out of range is refused.
            Assert.Equal(1, (int)JObject.Parse(Call("Vantage.SmartEngineColorManager", "GetAbility").Payload)["ability"]);
            Assert.Equal(0, Call("Vantage.SmartEngineColorManager", "SetColorManagerState", "5").ErrorCode);
            Assert.Equal("5", Call("Vantage.SmartEngineColorManager", "GetColorManagerState").Payload);
            Assert.Equal(3, Call("Vantage.SmartEngineColorManager", "SetColorManagerState", "9").ErrorCode);
        }

        [Fact]
        public void ColorManagerDetailsHasThreeFlags()
        {
            var detail = (string)JObject.Parse(Call("Vantage.SmartEngineColorManager", "GetColorManagerDetails").Payload)["ColorTypeDetail"];
            Assert.Equal(3, detail.Length);
        }

        [Fact]
        public void GameToolStatesAreStoredAndReset()
        {
            Call("Vantage.SmartEngineGameTool", "SetAuxiliaryAimingState", "2");
            Call("Vantage.SmartEngineGameTool", "SetFPSState", "3");
            Assert.Equal("2", Call("Vantage.SmartEngineGameTool", "GetAuxiliaryAimingState").Payload);
            Assert.Equal("3", Call("Vantage.SmartEngineGameTool", "GetFPSState").Payload);
            Call("Vantage.SmartEngineGameTool", "GameToolReset");
            Assert.Equal("1", Call("Vantage.SmartEngineGameTool", "GetFPSState").Payload);
        }

        [Fact]
        public void NonNumericStateIsAnErrorResponse()
        {
            Assert.NotEqual(0, Call("Vantage.SmartEngineGameTool", "SetFPSState", "{\"v\":1}").ErrorCode);
        }

        [Fact]
        public void UnknownCommandIs404()
        {
            Assert.Equal(404, Call("Vantage.SmartEngineGameTool", "Nope").ErrorCode);
        }
    }
}
