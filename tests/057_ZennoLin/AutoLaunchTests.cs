using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Tests.ZennoLin
{
    public class AutoLaunchTests
    {
        // Without the companion package registered for the user, the program launches nothing and ends.
        [Fact]
        public void Launch_WithoutThePackage_DoesNotLaunch()
        {
            var asm = Assembly.Load("ZennoLin");
            asm.EntryPoint.Invoke(null, new object[] { new string[0] });
            var launch = asm.GetType("ZennoLin.ZennoLin").GetMethod("LaunchVantageAsync", BindingFlags.Public | BindingFlags.Static);
            Assert.False(((Task<bool>)launch.Invoke(null, null)).Result);
        }
    }
}
