using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Threading.Tasks;
using Xunit;

namespace Tests.MelroVoFocus
{
    // MelroVoFocus.exe is started by 015's FocusTimeContract as "start|resume <pipe handle> [minutes]";
    // here Main runs in-process so the pipe handle is valid. No focus session exists off Windows, so
    // only the pipe ends the wait.
    public class FocusProgramTests
    {
        // The program reads the pipe on a pool thread; other tests' waiting tasks must not hold it up.
        static FocusProgramTests() => System.Threading.ThreadPool.SetMinThreads(64, 64);

        private static int RunMain(params string[] args)
        {
            return (int)Assembly.Load("MelroVoFocus").EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void Start_RunsUntilTheStopByte()
        {
            using (var pipe = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable))
            {
                var run = Task.Factory.StartNew(() => RunMain("start", pipe.GetClientHandleAsString(), "25"), TaskCreationOptions.LongRunning);
                Assert.False(run.Wait(500));
                pipe.WriteByte(1);
                pipe.Flush();
                Assert.True(run.Wait(30000)); // the pipe is read on a pool thread, which a loaded machine may start late
                Assert.Equal(0, run.Result);
            }
        }

        [Fact]
        public void Resume_EndsWhenTheCallerClosesThePipe()
        {
            var pipe = new AnonymousPipeServerStream(PipeDirection.Out, HandleInheritability.Inheritable);
            var run = Task.Factory.StartNew(() => RunMain("resume", pipe.GetClientHandleAsString()), TaskCreationOptions.LongRunning);
            Assert.False(run.Wait(500));
            pipe.Dispose();
            Assert.True(run.Wait(30000)); // the pipe is read on a pool thread, which a loaded machine may start late
            Assert.Equal(0, run.Result);
        }

        [Fact]
        public void Start_WithAnUnusablePipeHandle_EndsAtOnce()
        {
            var run = Task.Factory.StartNew(() => RunMain("start", "nopipe", "25"), TaskCreationOptions.LongRunning);
            Assert.True(run.Wait(30000));
            Assert.Equal(0, run.Result);
        }

        [Theory]
        [InlineData("stop", "3")]
        [InlineData("start", "3")]
        [InlineData("start", "3", "soon")]
        public void BadArguments_GiveMinusOne(params string[] args)
        {
            Assert.Equal(-1, RunMain(args));
        }
    }
}
