using System;
using System.Runtime.InteropServices;
using System.Text;
using Evritra.LdeApi.Marshal.Core.CommonApi;
using Evritra.LdeApi.Marshal.Core.Interfaces;
using Evritra.LdeApi.Marshal.Lde;
using Xunit;

namespace Tests.EvritraLdeApiMarshal
{
    public class MarshalTests
    {
        /// <summary>
        /// Without the native engine every wrapper fails at its native create call, and the
        /// failure reaches the caller as DllNotFoundException.
        /// </summary>
        [Fact]
        public void EachWrapperFailsAtNativeCreateWithoutTheEngine()
        {
            Func<IApiHandler>[] creates =
            {
                () => new LsdkApi(), () => new ModuleApi(), () => new DeviceApi(), () => new TestApi(),
                () => new ToolApi(), () => new ExecutionApi(null), () => new LogHistoryApi(),
                () => new ConfigIniApi(), () => new SystemInfoApi(),
            };
            foreach (var create in creates)
                Assert.Throws<DllNotFoundException>(() => create());
        }

        /// <summary>The engine calls back with a UTF-8 JSON payload and the caller's context.</summary>
        [Fact]
        public unsafe void StringCallbackDecodesUtf8PayloadAndPassesContext()
        {
            string got = null;
            IntPtr gotContext = IntPtr.Zero;
            StringContextEventHandler handler = (payload, context) => { got = payload; gotContext = context; };
            string json = "{\"device\":\"Caméra Ω ✓\"}";
            byte[] bytes = Encoding.UTF8.GetBytes(json + "\0");
            fixed (byte* p = bytes)
            {
                var call = (delegate* unmanaged[Cdecl]<IntPtr, IntPtr, void>)Marshal.GetFunctionPointerForDelegate(handler);
                call((IntPtr)p, (IntPtr)42);
            }
            GC.KeepAlive(handler);
            Assert.Equal(json, got);
            Assert.Equal((IntPtr)42, gotContext);
        }

        /// <summary>The focus-window callback carries a full 64-bit window handle.</summary>
        [Fact]
        public unsafe void FocusWindowCallbackKeepsTheWhole64BitHandle()
        {
            ulong got = 0;
            ULongContextEventHandler handler = (hwnd, context) => got = hwnd;
            var call = (delegate* unmanaged[Cdecl]<ulong, IntPtr, void>)Marshal.GetFunctionPointerForDelegate(handler);
            call(0xFFFF00001234ABCDUL, IntPtr.Zero);
            GC.KeepAlive(handler);
            Assert.Equal(0xFFFF00001234ABCDUL, got);
        }
    }
}
