/*
 * Exposes the BiosOD native calls as contract handlers that return synchronous Response objects.
 * The static constructor calls BiosODAgent.Init once, before any handler runs, and GetAbility
 * reports that cached result. Each handler turns the native boolean into ErrorCode 0 with
 * "Succeed" or ErrorCode 1 with "Failed".
 */
using System;
using Evritra.VantageService.Utilities.Contract;
using Evritra.VantageService.Utilities.LogUtil;


namespace SmartPanelAddin.ContractHandlers
{
    public class BiosODResponder
    {
        /// <summary>
        /// Result of the one-time native Init, read by GetAbility; it stays false if Init failed.
        /// </summary>
        static bool initRet = false;
        static BiosODResponder()
        {
            BiosODResponder.initRet = BiosODAgent.Init();
        }
        ~BiosODResponder()
        {
            BiosODAgent.Uninit();
        }

        public static Response GetAbility(string payload, Action<Response> reportProgress)
        {
            return new Response()
            {
                ErrorCode = BiosODResponder.initRet == false ? 1 : 0,
                ErrorDesc = BiosODResponder.initRet == true ? "Succeed" : "Failed",
                Type = ResponseType.SyncData
            };
        }

        public static Response Uninit(string payload, Action<Response> reportProgress)
        {
            var ret = BiosODAgent.Uninit();
            return new Response()
            {
                ErrorCode = ret == false ? 1 : 0,
                ErrorDesc = ret == true ? "Succeed" : "Failed",
                Type = ResponseType.SyncData
            };
        }

        /// <summary>
        /// If the native read fails, status keeps its false starting value, so the payload is "0"
        /// alongside ErrorCode 1.
        /// </summary>
        public static Response GetODStatus(string payload, Action<Response> reportProgress)
        {
            bool ret = false;
            bool status = false;
            ret = BiosODAgent.GetODStatus(ref status);
            return new Response()
            {
                ErrorCode = ret == false ? 1 : 0,
                ErrorDesc = ret == true ? "Succeed" : "Failed",
                Payload = (status == true ? 1 : 0).ToString(),
                Type = ResponseType.SyncData
            };
        }

        /// <summary>
        /// Any positive integer payload means on: "2" passes true, while "0" or "-1" passes false.
        /// A non-numeric payload makes int.Parse throw.
        /// </summary>
        public static Response SetODStatus(string payload, Action<Response> reportProgress)
        {
            bool ret = BiosODAgent.SetODStatus(int.Parse(payload) > 0);
            return new Response()
            {
                ErrorCode = ret == false ? 1 : 0,
                ErrorDesc = ret == true ? "Succeed" : "Failed",
                Type = ResponseType.SyncData
            };
        }

        /// <summary>
        /// Turns the flag off and ignores whether the native call succeeded.
        /// </summary>
        public static void Reset()
        {
            BiosODAgent.SetODStatus(false);
        }

        public static void Uninstall()
        {
            Reset();
        }
    }
}
