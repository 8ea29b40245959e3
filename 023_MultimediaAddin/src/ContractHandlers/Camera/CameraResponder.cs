using System;
using Evritra.VantageService.Utilities.Contract;

namespace MultimediaAddin.ContractHandlers.Camera
{
    public static class CameraResponder
    {
        public static Response HandleCommand(Request request, Action<Response> reportProgress = null)
        {
            CameraAccess camera = CameraAccess.Instance;
            string payload = string.Empty;
            switch (request.Command)
            {
                case "Set-Camera-Privacy":
                    camera.SetPrivacy(Convert.ToBoolean(request.Payload));
                    payload = camera.GetPrivacy().ToString();
                    break;
                case "Get-Camera-Privacy":
                    payload = camera.GetPrivacy().ToString();
                    break;
                case "Set-CameraBGBlurSettings":
                    camera.SetBGBlur(int.Parse(request.Payload));
                    payload = camera.GetBGBlur().ToString();
                    break;
                case "Get-CameraBGBlurSettings":
                    payload = camera.GetBGBlur().ToString();
                    break;
                case "Get-Capability":
                case "Get-CameraPermission":
                    payload = camera.GetPermission().ToString();
                    break;
                case "Handle-AppUninstall":
                    camera.RestoreDefaultAsync(request.Payload).Wait();
                    break;
            }
            return new Response { ErrorCode = 0, ErrorDesc = "Succeed", Payload = payload, Type = ResponseType.Result };
        }
    }
}
