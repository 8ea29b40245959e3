/*
 * Wraps a native noise-cancelling plugin DLL through P/Invoke, using a protocol of string actions
 * and data. RegisterSEMessage stores a managed handler, passes a cdecl callback to se_plugin_init
 * under this wrapper's module id, and queries "ability". SyncSendMsg sends an action, copies the
 * plugin's reply out of native memory, and frees that memory with se_plugin_delete. Messages the
 * plugin starts arrive in FNSECallBack, which decodes three UTF-8 strings, calls the stored
 * handler and writes its reply into the plugin's buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SmartNoiseCancelledAddin
{
    public class SENoiseCancellingWrap
    {
        #region DLL functions
        /// <summary>
        /// DefaultDllImportSearchPaths with AssemblyDirectory, on each import below, makes the DLL
        /// load from the assembly's own folder.
        /// </summary>
        private const string PLUGINNAME = "SENoiseCancellingPlugin64.dll";
        /// <summary>
        /// The signature and cdecl convention must match what the native side calls. repLen is the
        /// capacity of the reply buffer that the plugin supplies.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int _fnsecallback(byte* strmodule, byte* action, byte* data, byte** response, int repLen);
        // init() callback for Noise Cancelling Plugin
        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int se_plugin_init(string strmodule, _fnsecallback callback);

        // Noise Cancelling Plugin to send action and data
        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static unsafe extern int se_plugin_action(string action, string data, byte** response);
        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int se_plugin_delete(IntPtr buff);

        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr se_plugin_new(int length);
        #endregion
        public SENoiseCancellingWrap() { }
        /// <summary>
        /// The delegate is kept in a field so the garbage collector cannot collect it while native
        /// code still holds its function pointer; GC.KeepAlive protects it only up to that call.
        /// </summary>
        private _fnsecallback fnsecallback = null;
        private static SENoiseCancellingWrap _instance;
        public static SENoiseCancellingWrap Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SENoiseCancellingWrap();
                }
                return _instance;
            }
        }

        public unsafe void RegisterSEMessage(Func<string, string, string, string> callback)
        {
            _asyncMsgHandle = callback;
            fnsecallback = FNSECallBack;
            // The module id "F4006" passed here is the same string that SENoiseCancelledAgent
            // compares as NCPLUGINID when it routes callbacks.
            se_plugin_init(ADDINID, fnsecallback);
            GC.KeepAlive(fnsecallback);
            byte* res = null;
            // The "ability" reply is decoded but not kept. The native buffer is still freed when
            // one was returned.
            se_plugin_action("ability", string.Empty, &res);
            readString(res);
            if (res != null)
            {
                se_plugin_delete((IntPtr)res);
            }
        }
        public unsafe string SyncSendMsg(string action, string data = "")
        {
            byte* res = null;
            // The plugin allocates the reply and returns it through res; null means no reply and
            // yields an empty string. A non-null reply is decoded before se_plugin_delete frees
            // it, because the bytes cannot be read after the free.
            se_plugin_action(action, data, &res);
            string result = string.Empty;
            if (res != null)
            {
                result = readString(res);
                se_plugin_delete((IntPtr)res);
            }
            return result;
        }

        /// <summary>
        /// Static, so every instance shares this handler, and each RegisterSEMessage call replaces
        /// it.
        /// </summary>
        private static Func<string, string, string, string> _asyncMsgHandle;
        private const string ADDINID = "F4006";
        /// <summary>
        /// Returns 0 whether or not a handler is set. With no handler, the reply buffer is left
        /// untouched. A null handler result becomes an empty string, so writeString still writes a
        /// single terminator.
        /// </summary>
        private static unsafe int FNSECallBack(byte* strmodule, byte* action, byte* data, byte** response, int repLen)
        {
            if (_asyncMsgHandle != null)
            {
                string strModule = readString(strmodule);
                string strAction = readString(action);
                string strData = readString(data);
                string resData = _asyncMsgHandle(strModule, strAction, strData);
                resData = resData ?? string.Empty;
                writeString(response, repLen, resData);
            }

            return 0;
        }


        #region Private

        /// <summary>
        /// Reads a NUL-terminated byte string as UTF-8. A null pointer or a zero first byte gives
        /// an empty string. The length comes from scanning to the terminator; for example, three
        /// bytes and then 0 give len 3.
        /// </summary>
        private static unsafe string readString(byte* bp)
        {
            if (bp == null)
            {
                return string.Empty;
            }
            IntPtr prealBuff = (IntPtr)bp;
            if (Marshal.ReadByte(prealBuff) == 0)
            {
                return string.Empty;
            }

            int len = 0;
            for (byte* ptr = (byte*)prealBuff.ToPointer(); *ptr != 0; ptr++)
            {
                len++;
            }
            byte[] byteBuf = new byte[len];
            Marshal.Copy(prealBuff, byteBuf, 0, len);
            return Encoding.UTF8.GetString(byteBuf, 0, len);
        }
        private static unsafe void writeString(byte** bpp, int buffLength, string str)
        {
            if (bpp == null)
            {
                return;
            }
            if (str == null)
            {
                return;
            }
            byte[] encod = Encoding.UTF8.GetBytes(str);
            // The buffer needs room for the encoded bytes plus one terminator. For example, a
            // 5-byte UTF-8 reply needs repLen of at least 6; with a smaller buffer nothing is
            // written.
            if (buffLength < (encod.Length + 1))
            {
                return;
            }
            byte[] buff = new byte[encod.Length + 1];
            Buffer.BlockCopy(encod, 0, buff, 0, encod.Length);
            buff[encod.Length] = 0;
            var prealBuff = (IntPtr)bpp;
            Marshal.Copy(buff, 0, prealBuff, buff.Length);
        }
        #endregion
    }
}
