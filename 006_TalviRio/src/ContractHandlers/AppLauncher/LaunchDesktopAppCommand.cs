/*
 * Handles the LaunchDesktopApp contract by parsing a JSON payload into a launch request and
 * passing it to a new AppLauncherAgent. A shortcut path takes priority over an app name, so when
 * both are set only the shortcut branch runs. Missing or unparsable launch details give an
 * invalid-payload response, and a request with neither field gives a not-supported response. In
 * both launch branches the error code is Success once the agent returns, and the agent's result
 * travels in the JSON payload.
 */
using System;
using System.ComponentModel.Composition;
using Contracts.AppLauncher;
using Contracts.RequestType.Handlers;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using TalviRio.AppLauncher;

namespace TalviRio.ContractHandlers.AppLauncher
{
    /// <summary>
    /// handle LaunchDesktopApp contract
    /// </summary>
    public class LaunchDesktopAppCommand
    {
        /// <summary>
        /// handle contract
        /// </summary>
        public static new Evritra.VantageService.Utilities.Contract.Response Handle( string payload, Action<Evritra.VantageService.Utilities.Contract.Response> progressCallback = null )
        {
            DesktopAppLaunchRequest request = null;

            try
            {
                // Parse failures are swallowed and leave request null, which the next check turns
                // into an invalid-payload response.
                request = SerializeUtil.Serialization<DesktopAppLaunchRequest>.FromJson(payload);
            }
            catch
            {
            }

            // Catches both a null request and a request whose launch details are absent.
            if (request?.DesktopAppLaunchDetails == null)
            {
                return new Evritra.VantageService.Utilities.Contract.Response
                {
                    ErrorCode = (int)WCFErrorCode.General_Error_InvalidPayload,
                    ErrorDesc = "Invalid Parameters",
                    Payload = default(string),
                    Type = ResponseType.Payload
                };
            }

            // launch lnk path
            if (!string.IsNullOrEmpty(request.DesktopAppLaunchDetails.PathToLnkFile))
            {
                var appLauncherAgent = new AppLauncherAgent();
                AppLaunchResponse response = appLauncherAgent.LaunchDesktopApp(request);
                return new Evritra.VantageService.Utilities.Contract.Response
                {
                    ErrorCode = (int)WCFErrorCode.Success,
                    ErrorDesc = "Succeed",
                    Payload = response.ToJson(),
                    Type = ResponseType.Payload
                };
            }

            // lauch AppName
            if (!string.IsNullOrEmpty(request.DesktopAppLaunchDetails.AppName))
            {
                var appLauncherAgent = new AppLauncherAgent();
                var response = appLauncherAgent.LaunchPredefinedApp(request);
                // Unlike the shortcut branch, ErrorDesc is left null on success here.
                return new Evritra.VantageService.Utilities.Contract.Response
                {
                    ErrorCode = (int)WCFErrorCode.Success,
                    ErrorDesc = null ,
                    Payload = response.ToJson(),
                    Type = ResponseType.Payload
                };
            }

            // Reached only when PathToLnkFile and AppName are both null or empty.
            return new Evritra.VantageService.Utilities.Contract.Response
            {
                ErrorCode = (int) WCFErrorCode.General_Error_SeviceNotSupported,
                ErrorDesc = "Not support in companion addin",
                Payload = default(string),
                Type = ResponseType.Payload
            };
        }
    }
}
