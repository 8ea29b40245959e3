using System;
using Rendavan.Engine;
using Xunit;

namespace Tests.Rendavan
{
    public class EnginePluginDataBaseTests
    {
        [Fact]
        public void LastCheckTimeIsSavedAndReadBack()
        {
            long before = DateTime.Now.Ticks;
            PluginDataBase.Instance.SaveCheckUpdateHistoy();
            long saved = PluginDataBase.Instance.GetCheckUpdateHistoys();
            Assert.InRange(saved, before, DateTime.Now.Ticks);
        }
    }
}
