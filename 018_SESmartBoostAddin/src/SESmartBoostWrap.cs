using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SESmartBoostAddin
{
    /// <summary>
    /// SmartBoost function wrapper
    /// </summary>
    public class SESmartBoostWrap
    {
        private const string ADDINID = "F5016";
        private const string PLUGINNAME = "SESmartBoostPlugin64.dll";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private unsafe delegate int _fnsecallback(byte* strmodule, byte* action, byte* data, byte** response, int repLen);

#if !DEV_BINARY_IN_PLACE
        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_init", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
#endif

        private extern static int se_plugin_init([MarshalAs(UnmanagedType.LPStr)] string strmodule, _fnsecallback callback);

#if !DEV_BINARY_IN_PLACE
        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_action", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
#endif
        private extern static unsafe int se_plugin_action([MarshalAs(UnmanagedType.LPUTF8Str)] string action, [MarshalAs(UnmanagedType.LPUTF8Str)] string data, byte** response);

#if !DEV_BINARY_IN_PLACE
        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_delete", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
#endif
        private extern static int se_plugin_delete(IntPtr buff);

#if !DEV_BINARY_IN_PLACE
        [DllImport(PLUGINNAME, EntryPoint = "se_plugin_new", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
#endif
        private extern static IntPtr se_plugin_new(Int32 length);

        private _fnsecallback fnsecallback;
        private static SESmartBoostWrap _instance;

        private unsafe static string readString(byte* bp)
        {
            IntPtr pString = (IntPtr)bp;

            if (pString == IntPtr.Zero)
            {
                return string.Empty;
            }

            if (Marshal.ReadByte(pString) == 0)
            {
                return string.Empty;
            }
            //calculate length bytes
            int strLen = 0;
            byte* p = (byte*)pString.ToPointer();
            while (*p != 0)
            {
                strLen++;
                p++;
            }
            //alloc buffer
            byte[] strBytes = new byte[strLen];
            //read bytes
            Marshal.Copy(pString, strBytes, 0, strLen);
            //to string
            return Encoding.UTF8.GetString(strBytes, 0, strLen);
        }

        private unsafe static void writeString(byte** bpp, int buffLength, string str)
        {
            if ((IntPtr)bpp == IntPtr.Zero)
            {
                return;
            }
            if (str == null)
            {
                return;
            }
            //check buffLength
            byte[] strBytes = Encoding.UTF8.GetBytes(str);
            if (buffLength < strBytes.Length + 1)
            {
                //need set EOS '\0' char for security ,so add 1 length buffLength
                return;
            }

            //write the eos
            byte[] tstrBytes = new byte[strBytes.Length + 1];
            Buffer.BlockCopy(strBytes, 0, tstrBytes, 0, strBytes.Length);
            tstrBytes[strBytes.Length] = 0;

            IntPtr pBuffer = (IntPtr)bpp;

            //write to unsafe buffer
            Marshal.Copy(tstrBytes, 0, pBuffer, tstrBytes.Length);
        }

        /// <summary>
        /// SmartBoostWrap instance
        /// </summary>
        public static SESmartBoostWrap Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SESmartBoostWrap();
                }
                return _instance;
            }
        }

        /// <summary>
        /// RegisterSEMessage
        /// </summary>
        /// <param name="callback">callback delegate</param>
        public unsafe void RegisterSEMessage(Func<string, string, string, string> callback)
        {
            _asyncMsgHandle = callback;

            fnsecallback = FNSECallBack;
            se_plugin_init(ADDINID, fnsecallback);
            GC.KeepAlive(fnsecallback);

            byte* abilityReplyPtr = null;
            se_plugin_action("ability", string.Empty, &abilityReplyPtr);
            var abilityReply = readString(abilityReplyPtr);
            if ((IntPtr)abilityReplyPtr != IntPtr.Zero)
            {
                se_plugin_delete((IntPtr)abilityReplyPtr);
            }
        }

        /// <summary>
        /// SyncSendMsg
        /// </summary>
        /// <param name="action">action</param>
        /// <param name="data">data</param>
        /// <returns>result</returns>
        public unsafe string SyncSendMsg(string action, string data = "")
        {
            byte* p = null;
            se_plugin_action(action, data, &p);
            string ret = string.Empty;
            if ((IntPtr)p != IntPtr.Zero)
            {
                ret = readString(p);
                se_plugin_delete((IntPtr)p);
            }

            return ret;
        }

        private static Func<string, string, string, string> _asyncMsgHandle = null;

        private unsafe static int FNSECallBack(byte* strmodule, byte* action, byte* data, byte** response, int repLen)
        {
            if (_asyncMsgHandle != null)
            {
                var strmoduleStr = readString(strmodule);
                var actionStr = readString(action);
                var dataStr = readString(data);

                var handleRet = _asyncMsgHandle.Invoke(strmoduleStr, actionStr, dataStr);
                if (handleRet == null)
                {
                    handleRet = string.Empty;
                }

                writeString(response, repLen, handleRet);
            }

            return 0;
        }
    }
}
