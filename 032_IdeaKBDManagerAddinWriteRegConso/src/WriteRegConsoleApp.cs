/*
 * Asks a system-management RPC service to record the directory of the running assembly as a string
 * registry value, and retries until the service reports success or the attempts run out. Main
 * builds a list of key/value settings, serializes it to JSON, and places that text as the payload
 * of a request envelope. It then sends the request and reads only the error code from the reply.
 * Each attempt waits before sending, so even the first request is delayed.
 */
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace IdeaKBDManagerAddin_WriteRegConsoleApp
{
    public class WriteRegConsoleApp
    {
        /// <summary>
        /// Attempt cap: with 15 attempts and a 20000 ms wait, the loop can spend about five minutes
        /// sleeping before it gives up.
        /// </summary>
        public static int getTryCount()
        {
           return 15;
        }

        public static int getIntervalTime()
        {
            return 20000;
        }

        public static void Main(string[] args)
        {
            // An exception from a request counts as a failed attempt; any other exception stops
            // all remaining retries, and only its message is logged.
            try
            {
                LogUtil.Logger.Setup("IdeaKBDManagerAddin_WriteRegConsoleApp");
                LogUtil.Logger.Info("WriteRegRun");
                int TryCount = getTryCount();
                int errcode = 0;
                do
                {
                    // The wait comes before the request, so the first request goes out only after
                    // 20 seconds.
                    Thread.Sleep(getIntervalTime());
                    TryCount--;
                    Assembly execAssem = Assembly.GetExecutingAssembly();
                    string currentPath = Path.GetDirectoryName(null != execAssem ? execAssem.Location : "");
                    // The settings are serialized here, so the request below carries them as an
                    // already-encoded JSON string rather than as a nested object.
                    var settings = new SettingsRequest { SettingList = { new Setting { key = "Hive", value = "HKEY_LOCAL_MACHINE" },
                                                                         new Setting { key = "SubKey", value = "SOFTWARE\\Evritra\\HotkeyWidget" },
                                                                         new Setting { key = "ItemName", value = "Location" },
                                                                         new Setting { key = "ItemValue", value = currentPath },
                                                                         new Setting { key = "ItemType", value = "String" }}}.ToJson();
                    RpcClient defaultClient = new RpcClient("<RPC_CLIENT_ID>");
                    string reqStr = new Request
                    {
                        Contract = "SystemManagement.Regedit",
                        Command = "RegisterWidgetPath",
                        Payload = settings
                    }.ToJson();
                    Console.WriteLine(reqStr);
                    LogUtil.Logger.Info("Write Reg Request:" + reqStr);
                    try
                    {
                        var response = defaultClient.MakeRequest(reqStr, null, null);
                        LogUtil.Logger.Info("Write Reg Response:" + response.ToString());
                        // An error code of zero ends the loop, and any other code retries while
                        // attempts remain.
                        errcode = Response.FromJson(response).ErrorCode;
                    }
                    catch (Exception reqEx)
                    {
                        // A failed send or unreadable reply is given -1, so it retries like a
                        // nonzero error code.
                        errcode = -1;
                        LogUtil.Logger.Info("Exception: " + reqEx.Message);
                    }
                    LogUtil.Logger.Info("Write Reg: " + errcode.ToString());
                }
                while (errcode != 0 && TryCount != 0);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception: " + ex.Message);
            }
        }
        
        /// <summary>
        /// Only the errorcode field of the reply is mapped.
        /// </summary>
        [JsonObject("response")]
        public sealed class Response : Serialization<Response>
        {
            [JsonProperty("errorcode")]
            public int ErrorCode { get; set; }
        }

        public class Setting
        {
            public string key { get; set; }
            public string value { get; set; }
        }

        [JsonObject]
        public class SettingsRequest : Serialization<SettingsRequest>
        {
            public SettingsRequest()
            {
                // The list is created here so that the collection initializer in Main can add
                // items to it without assigning a list first.
                SettingList = new List<Setting>();
            }
            [JsonProperty("settingList")]
            [XmlElement("Setting", Form = XmlSchemaForm.Unqualified)]
            public List<Setting> SettingList { get; set; }
        }
    }
}
