using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using WidgetShared.Utilities;
using Xunit;
using ComTypes = System.Runtime.InteropServices.ComTypes;

namespace Tests.WidgetShared
{
    public class JsBridgeTests
    {
        /// <summary>
        /// Plays a function of the page: what a host object gets when the script passes a function.
        /// </summary>
        private class ScriptFunction : IDispatch
        {
            public readonly List<object[]> Calls = new List<object[]>();
            public int HResult;

            public void GetTypeInfoCount(out uint pctInfo) => pctInfo = 0;
            public void GetTypeInfo(uint iTInfo, int lcid, out IntPtr info) => info = IntPtr.Zero;
            public void GetIDsOfNames(ref Guid iid, string[] names, uint cNames, int lcid, int[] dispId) { }

            public int Invoke(int dispIdMember, ref Guid riid, int lcid, ComTypes.INVOKEKIND flags, ref ComTypes.DISPPARAMS dispParams,
                IntPtr varResult, IntPtr exceptionInfo, IntPtr argErr)
            {
                Assert.Equal(0, dispIdMember);
                Assert.Equal(ComTypes.INVOKEKIND.INVOKE_FUNC, flags);
                var args = Marshal.GetObjectsForNativeVariants(dispParams.rgvarg, dispParams.cArgs);
                Array.Reverse(args);
                Calls.Add(args);
                return HResult;
            }
        }

        /// <summary>
        /// Runs on the calling thread, as the widget's dispatcher does before its window has a handle.
        /// </summary>
        private class InlineDispatcher : IVantageUiDispatcher
        {
            public Task RunAsync(UiDispatcherAction action) { action(); return Task.CompletedTask; }
            public void Run(UiDispatcherAction action, Action cleanupAction = null) { action(); cleanupAction?.Invoke(); }
        }

        private static IVantageUiDispatcher Dispatcher() => new InlineDispatcher();

        [Fact]
        public void DispatchEventCallsThePageFunctionsAddedForThatName()
        {
            var listener = new EventListener(Dispatcher());
            var failing = new ScriptFunction { HResult = unchecked((int)0x80020009) };
            var first = new ScriptFunction();
            var other = new ScriptFunction();
            listener.AddEventListener("visibleChanged", failing);
            listener.AddEventListener("visibleChanged", first);
            listener.AddEventListener("VisibleChanged", other);

            listener.DispatchEvent("visibleChanged", true);
            listener.DispatchEvent("amoHotKeyPressed", null);
            listener.RemoveEventListener("visibleChanged", first);
            listener.DispatchEvent("visibleChanged", "{\"width\":10}");

            // A function that fails does not keep the next one from its call.
            Assert.Equal(2, failing.Calls.Count);
            Assert.Equal(new object[] { true }, Assert.Single(first.Calls));
            Assert.Equal("{\"width\":10}", failing.Calls[1][0]);
            Assert.Empty(other.Calls);
        }

        [Fact]
        public void JsCallbackGetsItsArgumentsInOrderAndItsResultComesBack()
        {
            var helper = new COMHelper(Dispatcher());
            var callback = new ScriptFunction();

            Assert.Equal(0, helper.InvokeJsCallBack(callback, new object[] { 200, "body" }));
            Assert.Equal(0, helper.InvokeJsCallBack(callback, new object[] { null }));
            Assert.Equal(0, helper.InvokeJsCallBack(callback));
            callback.HResult = 1;
            // A nonzero result is what makes the RPC client cancel its request.
            Assert.Equal(1, helper.InvokeJsCallBack(callback, "progress"));
            // A page that passed no function has nothing to call.
            Assert.Equal(0, helper.InvokeJsCallBack(null, "x"));

            Assert.Equal(new object[] { 200, "body" }, callback.Calls[0]);
            Assert.Equal(new object[] { null }, callback.Calls[1]);
            Assert.Empty(callback.Calls[2]);
            Assert.Equal(4, callback.Calls.Count);
        }
    }
}
