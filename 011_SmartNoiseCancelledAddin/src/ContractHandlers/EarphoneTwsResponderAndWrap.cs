/*
 * Routes earphone commands to the EarphoneTwsAgent singleton and wraps each result in a
 * Contract.Response with a JSON payload type. EarphoneTwsEvent is a separate singleton that
 * forwards int connect-status changes to whoever subscribes. EarphoneTwsWrap binds a native plugin
 * library loaded from the assembly directory. RegisterSEMessage hands the plugin a callback.
 * SyncSendMsg sends an action and data string and reads back a NUL-terminated UTF-8 reply, which
 * it then releases through se_plugin_delete. Messages the plugin pushes arrive in FNSECallBack,
 * which decodes them, passes them to the registered managed handler and writes that handler's
 * reply back.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Messaging;
using Contract = Evritra.VantageService.Utilities.Contract;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NAudio.CoreAudioApi;
using System.Xml.Serialization;
using System.Text;
using System.Runtime.InteropServices;

namespace SmartNoiseCancelledAddin.ContractHandlers
{
    /// <summary>
    /// Singleton that carries connect-status changes as a plain int. Raisers and listeners share it
    /// without holding references to each other.
    /// </summary>
    internal class EarphoneTwsEvent
    {
        private static EarphoneTwsEvent _instance = null;
        private static readonly object _obj = new object();
        public static EarphoneTwsEvent Instance
        {
            // Creation and return both happen under the lock, so concurrent first calls still
            // produce a single instance.
            get
            {
                lock (_obj)
                {
                    if (_instance == null)
                    {
                        _instance = new EarphoneTwsEvent();
                    }
                    return _instance;
                }
            }
        }
        public event Action<int> OnConnectStatusChangedEvent;
        /// <summary>
        /// Subscribers run synchronously on the caller's thread. With no subscribers the
        /// null-conditional call does nothing.
        /// </summary>
        public void RaiseConnectStatusChangedEvent(int connectStatus)
        {
            OnConnectStatusChangedEvent?.Invoke(connectStatus);
        }
    }

    /// <summary>
    /// Every handler has the same (payload, progressCallback) signature, and none of them uses
    /// progressCallback. Apart from ToastPopupMsgCommand, each sets ErrorCode 0 whatever the agent
    /// returns. Exceptions from the agent are not caught here, so they propagate to the caller.
    /// </summary>
    public class EarphoneTwsResponder
    {
        internal static Contract.Response ConnectCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("ConnectCommand, Payload: " + payload);
            // The raw payload string goes to the agent unchanged, and the agent's return string
            // becomes the response payload.
            String result = EarphoneTwsAgent.Instance.Connect(payload);
            return new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = result,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response GetBatteryCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("GetBatteryCommand, Payload: " + payload);
            // The incoming payload is only logged; the battery query takes no arguments.
            String result = EarphoneTwsAgent.Instance.GetBattery();
            Contract.Response response =  new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = result,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
            LogUtil.Logger.Info(string.Format("{0},response is : {1}", "GetBatteryCommand",response));
            return response;
        }

        internal static Contract.Response GetStatusCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("GetStatusCommand, Payload: " + payload);
            String result = EarphoneTwsAgent.Instance.GetStatus();
            return new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = result,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response SetEarphoneCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("SetEarphoneCommand, Payload: " + payload);
            String result = EarphoneTwsAgent.Instance.SetEarphone(payload);
            return new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = result,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response SimulateLowBatteryCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("SimulateLowBatteryCommand, Payload: " + payload);
            // The agent call returns nothing, so the response payload is the fixed string "0".
            EarphoneTwsAgent.Instance.SimulateLowBattery();
            return new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = "0",
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response SimulateLowBatteryCommandEx(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("SimulateLowBatteryCommandEx, Payload: " + payload);
            EarphoneTwsAgent.Instance.SimulateLowBatteryEx(payload);
            return new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = "0",
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        /// <summary>
        /// Outcomes: a null payload gives ErrorCode 1 with payload "payload is null". A failed
        /// QueueMessage gives ErrorCode 1 with "Fail" and echoes the payload. Otherwise the result
        /// is ErrorCode 0 and the payload is echoed.
        /// </summary>
        internal static Contract.Response ToastPopupMsgCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("ToastPopupMsgCommand, Payload: " + payload);

            int ErrorCode = 0;
            string ErrorDesc = "Succeed";
            string ResPayload = payload;

            if (payload != null)
            {
                // The payload is queued as the message body under a fixed target identifier with
                // no second argument. Only the returned bool decides success.
                if (MessagingHelper.QueueMessage(payload, null, "E046963F.EvritraCompanion_k1h2ywk1493x8"))
                {
                    LogUtil.Logger.Info("ToastPopupMsg: MessagingHelper.QueueMessage() success,queued by GenericMessagingAddin, and will be display later!!sID = " + payload);

                }
                else
                {
                    ErrorCode = 1;
                    ErrorDesc = "Fail";
                    LogUtil.Logger.Info("ToastPopupMsg: QueueMessage() fail!sID = " + payload);
                }
            }
            else
            {
                ErrorCode = 1;
                ErrorDesc = "Fail,payload is null!";
                ResPayload = "payload is null";
                LogUtil.Logger.Info("ToastPopupMsg: payload is null!");
            }

            return new Contract.Response
            {
                ErrorCode = ErrorCode,
                ErrorDesc = ErrorDesc,
                Payload = ResPayload,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response FirstBtConnectCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("FirstBtConnectCommand, Payload: " + payload);

            int ErrorCode = 0;
            string ErrorDesc = "Succeed";
            string ResPayload = payload;

            // The agent always receives an empty string here, not the incoming payload, which is
            // only echoed back.
            EarphoneTwsAgent.Instance.FirstConnectPopupActionHandle("");

            return new Contract.Response
            {
                ErrorCode = ErrorCode,
                ErrorDesc = ErrorDesc,
                Payload = ResPayload,
                Type = Contract.ResponseType.ResponseJsonPayload
            };

        }

        internal static Contract.Response AudioToSettingCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("AudioToSettingCommand, Payload: " + payload);

            int ErrorCode = 0;
            string ErrorDesc = "Succeed";
            string ResPayload = payload;

            #pragma warning disable CS4014

            Windows.System.Launcher.LaunchUriAsync(new System.Uri("evritra-vantage3:audio"));

            #pragma warning restore CS4014

            return new Contract.Response
            {
                ErrorCode = ErrorCode,
                ErrorDesc = ErrorDesc,
                Payload = ResPayload,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response GetFwVersionCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("GetFwVersionCommand, Payload: " + payload);
            string result = EarphoneTwsAgent.Instance.GetFwVersion();
            return new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = result,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response DownloadInstallFWCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("DownloadInstallFWCommand, Payload: " + payload);
            string result = EarphoneTwsAgent.Instance.DownloadInstallFW();
            return new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
                Payload = result,
                Type = Contract.ResponseType.ResponseJsonPayload
            };
        }

        internal static Contract.Response GetEarphoneTWSAbilityCommand(String payload, Action<Contract.Response> progressCallback)
        {
            LogUtil.Logger.Info("GetEarphoneTWSAbilityCommand " + payload);
            // The bool is turned into the literal strings "true" or "false" so it fits the JSON
            // payload type.
            bool result = EarphoneTwsAgent.Instance.GetEarphoneTWSAbility();
            Contract.Response response = new Contract.Response
            {
                ErrorCode = 0,
                ErrorDesc = "Succeed",
            };
            if (result)
            {
                response.Payload = "true";
            }
            else
            {
                response.Payload = "false";
            }
            response.Type = Contract.ResponseType.ResponseJsonPayload;
            LogUtil.Logger.Info("GetEarphoneTWSAbilityCommand end");
            return response;
        }
    } 
}

namespace SmartNoiseCancelledAddin.ContractHandlers
{
     /// <summary>
     /// Managed side of the native plugin. The same two helpers, readString and writeString, handle
     /// every string that crosses the boundary in either direction.
     /// </summary>
     public class EarphoneTwsWrap
     {
        private const string PLUGINNAME = "EarphoneTWS.dll";
        private const string ADDINID = "F5001";

        /// <summary>
        /// Cdecl matches the plugin's calling convention. The arguments are raw byte pointers, so
        /// the callback decodes them itself as UTF-8 instead of relying on marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        unsafe delegate int _fnsecallback(byte* strmodule, byte* action, byte* data, byte** response, int repLen);

        /// <summary>
        /// Holding the delegate in an instance field of the singleton keeps it reachable after
        /// RegisterSEMessage returns, so the plugin can still call it later.
        /// </summary>
        private _fnsecallback fnsecallback;

        /// <summary>
        /// The string parameters are marshalled as ANSI on the way in, while replies coming back
        /// are decoded as UTF-8 by readString.
        /// </summary>
        [DllImport(PLUGINNAME,
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int se_plugin_init(string strmodule, _fnsecallback callback);

        [DllImport(PLUGINNAME,
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private unsafe static extern int se_plugin_action(string action, string data, byte** response);

        [DllImport(PLUGINNAME,
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern int se_plugin_delete(IntPtr buff); 

        [DllImport(PLUGINNAME,
            CallingConvention = CallingConvention.Cdecl,
            CharSet = CharSet.Ansi)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.AssemblyDirectory)]
        private static extern IntPtr se_plugin_new(int length);
        /// <summary>
        /// Counts bytes up to the first zero, copies that many, and decodes them as UTF-8. For
        /// example, the bytes 'o','k',0 give count 2 and return "ok". A null pointer or a leading
        /// zero byte returns an empty string without scanning.
        /// </summary>
        unsafe private static string readString(byte* bp)
        {
            if (bp == null)
                return string.Empty;
            IntPtr buff = (IntPtr)bp;
            if (System.Runtime.InteropServices.Marshal.ReadByte(buff) == 0)
                return string.Empty;
            int count = 0;
            byte* p = (byte*)buff.ToPointer();
            while (*p++ != 0)
                count++;
            byte[] rawData = new byte[count];
            System.Runtime.InteropServices.Marshal.Copy(buff, rawData, 0, count);
            return Encoding.UTF8.GetString(rawData, 0, count);
        }

        private static EarphoneTwsWrap _instance;
        public static EarphoneTwsWrap Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EarphoneTwsWrap();
                }
                return _instance;
            }
        }

        private static Func<string, string, string, string> _asyncMsgHandle;
        /// <summary>
        /// The handler is stored statically so the static FNSECallBack can reach it. The plugin is
        /// initialised with ADDINID and the callback, then queried with "ability". Its reply is
        /// read and the buffer released.
        /// </summary>
        unsafe public void RegisterSEMessage(Func<string, string, string, string> callback)
        {
            _asyncMsgHandle = callback;
            fnsecallback = FNSECallBack;
            se_plugin_init(ADDINID, fnsecallback);
            GC.KeepAlive(fnsecallback);

            byte* text = null;
            se_plugin_action("ability", "", &text);
            string t = readString(text);
            if ((IntPtr)text != IntPtr.Zero)
            {
                se_plugin_delete((IntPtr)text);
            }
            return;
        }

        /// <summary>
        /// The plugin's return code is ignored; only the reply buffer matters. When the plugin
        /// leaves the pointer null, the method returns an empty string.
        /// </summary>
        unsafe public string SyncSendMsg(string action, string data = "")
        {
            byte* text = null;
            se_plugin_action(action, data, &text);
            string response = string.Empty;
            if ((IntPtr)text != IntPtr.Zero)
            {
                // The text must be read before se_plugin_delete releases the buffer, because
                // readString reads directly from that memory.
                response = readString(text);
                se_plugin_delete((IntPtr)text);
            }
            return response;
        }

        /// <summary>
        /// Always returns 0 to the plugin. When no handler is registered, nothing is written into
        /// the response area.
        /// </summary>
        unsafe private static int FNSECallBack(byte* strmodule, byte* action, byte* data, byte** response, int repLen)
        {
            if (_asyncMsgHandle != null)
            {
                string s, a, d, rsp;
                s = readString(strmodule);
                a = readString(action);
                d = readString(data);
                // An exception from the handler is logged rather than thrown back across the
                // native boundary. It is then treated like a null reply, so an empty string is
                // written.
                try
                {
                    rsp = _asyncMsgHandle(s, a, d);
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error(ex.Message);
                    rsp = null;
                }
                rsp = rsp ?? string.Empty;
                writeString(response, repLen, rsp);
            }

            return 0;
        }

        /// <summary>
        /// Nothing is written when the pointer is null, the string is null, or the encoded bytes
        /// plus the terminating zero exceed buffLength. For example, "abc" needs 4 bytes, so a
        /// repLen of 3 writes nothing.
        /// </summary>
        unsafe private static void writeString(byte** bpp, int buffLength, string str)
        {
            if (bpp == null)
                return;
            if (str == null)
                return;
            byte[] data = Encoding.UTF8.GetBytes(str);
            if (buffLength < data.Length + 1)
                return;
            byte[] buff = new byte[data.Length + 1];
            System.Buffer.BlockCopy(data, 0, buff, 0, data.Length);
            buff[data.Length] = 0;
            // The bytes are copied to the address held in bpp itself, not to the address stored at
            // that location.
            IntPtr pAddr = (IntPtr)bpp;
            System.Runtime.InteropServices.Marshal.Copy(buff, 0, pAddr, buff.Length);
        }

        /// <summary>
        /// Returns true only when moduleId exactly equals the fixed module id and msgAction is one
        /// of the six listed action names. Both comparisons are ordinal and case-sensitive, so any
        /// other module or action returns false.
        /// </summary>
        private bool IsRequestFromEarphoneTWS(string moduleId, string msgAction)
        {
            bool result = false;
            if (moduleId == "F0800")
            {
                if (msgAction == "parse_tws_fw_version"
                    || msgAction == "parse_tws_fw_downloadurl"
                    || msgAction == "parse_tws_fw_filesize"
                    || msgAction == "parse_tws_fw_UseQaEnvironment"
                    || msgAction == "parse_tws_fw_softwaretype"
                    || msgAction == "parse_tws_fw_sha256")
                {
                    result = true;
                }
            }
            return result;
        }
    }
}
