using Evritra.VantageService.Utilities.Contract;
using System;

namespace SmartColorAddin.ContractHandlers
{
    class SmartColorResponder
    {
        private static Response Result(string payload, int errorCode = 0)
        {
            var response = new Response
            {
                ErrorCode = errorCode,
                ErrorDesc = errorCode == 0 ? "Succeed" : "Failed",
                Payload = payload,
                Type = ResponseType.Synchronous
            };
            LogUtil.Logger.Info(response.Payload);
            return response;
        }

        public static Response GetAbility(string payload, Action<Response> reportProgress)
        {
            return Result($@"{{""ability"":{SmartColorManagerAgent.GetInstance().GetAbility()}}}");
        }

        public static Response GetIs24H2OrLater(string payload, Action<Response> reportProgress)
        {
            return Result(SmartColorManagerAgent.GetInstance().GetIs24H2OrLater() ? "true" : "false");
        }

        public static Response GetColorManagerState(string payload, Action<Response> reportProgress)
        {
            return Result(SmartColorManagerAgent.GetInstance().GetState().ToString());
        }

        public static Response SetColorManagerState(string payload, Action<Response> reportProgress)
        {
            bool ok = SmartColorManagerAgent.GetInstance().SetState(int.Parse(payload));
            return Result(ok ? "true" : "false", ok ? 0 : 3);
        }

        public static Response SetColorManagerStateByScene(string payload, Action<Response> reportProgress)
        {
            bool ok = SmartColorManagerAgent.GetInstance().SetStateByScene(int.Parse(payload));
            return Result(ok ? "true" : "false", ok ? 0 : 3);
        }

        public static Response GetColorManagerType(string payload, Action<Response> reportProgress)
        {
            return Result(SmartColorManagerAgent.GetInstance().GetColorType().ToString());
        }

        public static Response GetColorManagerDetails(string payload, Action<Response> reportProgress)
        {
            return Result(SmartColorManagerAgent.GetInstance().GetDetails());
        }

        public static void Uninstall()
        {
            LogUtil.Logger.Info("Uninstall--reset colour manager");
            SmartColorManagerAgent.GetInstance().Reset();
        }
    }
}
