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
        /// Every wrapper holds the engine instance from its native create call until Dispose, which
        /// releases it and leaves the handle at zero.
        /// </summary>
        [Fact]
        public void EachWrapperHoldsItsNativeInstanceUntilDispose()
        {
            Func<IApiHandler>[] creates =
            {
                () => new LsdkApi(), () => new ModuleApi(), () => new DeviceApi(), () => new TestApi(),
                () => new ToolApi(), () => new ExecutionApi(null), () => new LogHistoryApi(),
                () => new ConfigIniApi(), () => new SystemInfoApi(),
            };
            foreach (var create in creates)
            {
                var api = create();
                Assert.NotEqual(IntPtr.Zero, api.ApiHandler);
                ((IDisposable)api).Dispose();
                Assert.Equal(IntPtr.Zero, api.ApiHandler);
            }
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
