/*
 * Wraps the native SESmartAntenna plug-in in the x64 folder for two-way string messaging. The
 * Instance getter creates one wrapper and routes the plug-in's log output to the Logger.
 * RegisterSEMessage stores a managed handler, registers a static callback with se_plugin_init and
 * sends an ability action. After that, SyncSendMsg sends actions and decodes their replies, while
 * FNSECallBack passes messages raised by the plug-in to the stored handler and writes its answer
 * back. Strings from the plug-in are zero-terminated UTF-8, and each buffer it returns is released
 * through se_plugin_delete.
 */
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SmartDisplayAddin.ContractHandlers
{
    public class SEAntennaWrap
    {
        private const string ADDINID = "F3005";
        private const string PLUGINNAME = "x64\\SESmartAntenna.dll";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private delegate void _fn_se_log_callback(int level, string log);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int _fnsecallback(byte* strmodule, byte* action, byte* data, byte* response, int repLen);
        /// <summary>
        /// This field lives on the singleton, so the delegate passed to se_plugin_init stays
        /// reachable for as long as the instance does. A collected delegate would leave the plug-in
        /// calling a dead pointer.
        /// </summary>
        private _fnsecallback fnsecallback;

        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern int se_plugin_init(string strmodule, _fnsecallback callback);

        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern unsafe int se_plugin_action(string action, string data, byte** response);

        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern unsafe int se_plugin_delete(IntPtr buff);

        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        private static extern unsafe IntPtr se_plugin_new(int length);

        [DllImport(PLUGINNAME, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int log_init(_fn_se_log_callback callback);

        /// <summary>
        /// read string
        /// </summary>
        private static unsafe string readString(byte* bp)
        {
            // Counts bytes up to the zero terminator, copies exactly that many and decodes them as
            // UTF-8, so the terminator is never part of the result. For example, bytes 61 62 00
            // give "ab".
            var strPoint = (IntPtr)bp;
            if (Marshal.ReadByte(strPoint) == '\0')
                return string.Empty;

            int size = 0;
            var ap = (byte*)strPoint.ToPointer();
            while (*ap != '\0')
            {
                ++size;
                ++ap;
            }

            var buffer = new byte[size];
            Marshal.Copy(strPoint, buffer, 0, size);

            return Encoding.UTF8.GetString(buffer, 0, size);
        }

        public static SEAntennaWrap Instance
        {
            get
            {
                // The log callback is registered once, right after the first wrapper is created
                // and before that wrapper is returned.
                if (_instance == null)
                {
                    _instance = new SEAntennaWrap();
                    InitializeLog();
                }

                return _instance;
            }
        }

        /// <summary>
        /// register smart eye message
        /// </summary>
        public unsafe int RegisterSEMessage(Func<string, string, string, string> callback)
        {
            _asyncMsgHandle = callback;

            fnsecallback = new _fnsecallback(FNSECallBack);

            // init
            int ret = se_plugin_init(ADDINID, fnsecallback);
            // GC.KeepAlive only guards the delegate up to this point; the field assignment above
            // is what keeps it alive afterwards.
            GC.KeepAlive(fnsecallback);

            // get ability
            var buf = (byte*)null;
            // The plug-in allocates the reply and writes its address into buf. A zero address
            // means no reply; a non-zero one is freed with the plug-in's own se_plugin_delete, not
            // with a managed allocator.
            se_plugin_action("ability", string.Empty, &buf);
            if ((long)buf != 0)
                readString(buf);

            if ((long)buf != 0)
            {
                se_plugin_delete((IntPtr)buf);
            }

            return ret;
        }

        public unsafe string SyncSendMsg(string moduleId, string action, string data = "")
        {
            var buf = (byte*)null;
            se_plugin_action(action, data, &buf);
            // A null reply becomes string.Empty, so callers never get null from this method.
            var ret = (long)buf != 0 ? readString(buf) : string.Empty;
            if ((long)buf != 0)
            {
                se_plugin_delete((IntPtr)buf);
            }

            return ret;
        }

        private static unsafe int FNSECallBack(byte* strmodule, byte* action, byte* data, byte* response, int repLen)
        {
            // Until RegisterSEMessage has stored a handler, calls from the plug-in are answered
            // with 0 and nothing is written to response.
            if (_asyncMsgHandle != null)
            {
                var moduleId = readString(strmodule);
                var act = readString(action);
                var pData = readString(data);
                var resp = _asyncMsgHandle(moduleId, act, pData);

                if (resp == null)
                    resp = string.Empty;

                // Written with its terminator into the plug-in's buffer only where it fits in
                // repLen bytes.
                var reply = Encoding.UTF8.GetBytes(resp);
                // The test reply.Length < repLen leaves one byte for the terminator. With repLen
                // 8, a 7-byte reply is written followed by a zero, while an 8-byte reply is not
                // written at all.
                if (response != null && reply.Length < repLen)
                {
                    Marshal.Copy(reply, 0, (IntPtr)response, reply.Length);
                    response[reply.Length] = 0;
                }
            }

            return 0;
        }

        private static void InitializeLog()
        {
            var cb = new _fn_se_log_callback(WriteLog);
            // Storing the delegate in a static field keeps it reachable after this method returns,
            // which GC.KeepAlive on its own does not do.
            _logCallback = cb;
            GC.KeepAlive(cb);
            log_init(cb);
        }

        private static void WriteLog(int level, string log)
        {
            // Levels 1 to 5 map to Error, Warn, Info, Debug and Trace. Any other level, such as 0
            // or 9, is logged as Info.
            switch (level)
            {
                case 1:
                    Logger.Error(log);
                    break;
                case 2:
                    Logger.Warn(log);
                    break;
                case 3:
                    Logger.Info(log);
                    break;
                case 4:
                    Logger.Debug(log);
                    break;
                case 5:
                    Logger.Trace(log);
                    break;
                default:
                    Logger.Info(log);
                    break;
            }
        }

        private static SEAntennaWrap _instance;

        /// <summary>
        /// This field is static so the static FNSECallBack can reach it. RegisterSEMessage sets it,
        /// and every wrapper shares it.
        /// </summary>
        private static Func<string, string, string, string> _asyncMsgHandle;

        private static _fn_se_log_callback _logCallback;
    }
}
