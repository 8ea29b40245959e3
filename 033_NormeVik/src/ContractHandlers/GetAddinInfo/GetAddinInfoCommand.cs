/*
 * Answers add-in information queries with the add-in version and the current server init mode, in
 * two contract versions; HandleV2 also reports whether the current user is an administrator. Both
 * handlers serialize their response object into the payload. Both turn any exception into an error
 * response.
 */
using Evritra.VantageService.Utilities.Contract;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Utils;
using NormeVik.Engine.Extensions;
using NormeVik.Engine.Services;
using NormeVik.LdeApi.LdeApiManager;
using NormeVik.Utils;
using System;

namespace NormeVik.ContractHandlers.GetAddinInfo
{
    public static class GetAddinInfoCommand
    {
        /// <summary>
        /// The version is read once, when the class is initialized, and reused by every call to
        /// either handler.
        /// </summary>
        private static string _addinVersion = AddinInfoUtils.GetAddinVersion();

        public static Response Handle(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // The server mode is read from LdeApiManager's static ServerInitMode at call time,
                // not cached like the version, and is converted to the contract's mode type.
                var result = new AddinInformationResponse
                {
                    AddinVersion = _addinVersion,
                    ServerMode = LdeApiManager.ServerInitMode.ToServerInitModeType(),
                };
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = result.ToJson(),
                    ErrorDesc = "Success"
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }

        public static Response HandleV2(Request req, Action<Response> progressCallback = null)
        {
            try
            {
                // A new PrivilegeVerificationService is created on each call, so the admin check
                // is redone for every request.
                var privilegeVerificationService = new PrivilegeVerificationService();

                var result = new AddinInformationResponseV2
                {
                    AddinVersion = _addinVersion,
                    ServerMode = LdeApiManager.ServerInitMode.ToServerInitModeType(),
                    IsUserAdmin = privilegeVerificationService.IsUserAdministrator(),
                };
                return new Response
                {
                    Type = ResponseType.Success,
                    Payload = result.ToJson(),
                    ErrorDesc = "Success"
                };
            }
            catch (Exception ex)
            {
                return ResponseUtilities.ExceptionMessageFactory(ex);
            }
        }
    }
}
