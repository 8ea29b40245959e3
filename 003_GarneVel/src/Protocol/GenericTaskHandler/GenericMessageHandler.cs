/*
 * Turns a protocol activation whose query string mentions notificationId into a request to a
 * plugin reached over RPC. HandleForegroundRequest filters the activation and passes the raw query
 * string to ForwardToGenericMessaging. That method wraps the string in a contract/command/payload
 * JSON message and reports success when the plugin's reply is non-blank. Both methods catch
 * exceptions, log them and return false.
 */
using System;
using System.Linq;
using System.Windows;
using Evritra.VantageService.Utilities;
using System.Net.Http;
using Windows.ApplicationModel.Activation;
using GarneVel.RpcCommon;
using Newtonsoft.Json;

namespace GarneVel.Protocol.GenericTaskHandler
{
    public sealed class GenericMessageHandler
    {
        private const string NotificationInvokedContractName = "SystemManagement.Messaging";
        private const string NotificationInvocationCommandName = "Forward-MessageInvocation";

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the single instance thread-safely on the first
        /// GetInstance call.
        /// </summary>
        private static readonly Lazy<GenericMessageHandler> Instance =
            new(() => new GenericMessageHandler());

        private GenericMessageHandler()
        {

        }

        public static GenericMessageHandler GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Handle GenericMessage request sent by Winodws notification when app is open
        /// </summary>
        /// <param name="activatedArgs">Activation data sent by Windows</param>
        /// <returns>True if GenericMessage request processed successsfully</returns>
        public bool HandleForegroundRequest(VantageActivationArgs activatedArgs)
        {
            bool status = false;
            try
            {
                string toastRequestArgument = string.Empty;

                if (activatedArgs != null && 
                    activatedArgs.Kind == ActivationKind.Protocol)
                {
                    var queryString = activatedArgs.Uri?.Query;
                    // The match is a case-insensitive substring test on the whole query, so
                    // "?NotificationId=5" passes; any other activation returns false without an
                    // RPC call.
                    if (!string.IsNullOrWhiteSpace(queryString) &&
                        queryString.IndexOf("notificationId", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        toastRequestArgument = queryString;
                    }
                }

                if (!string.IsNullOrEmpty(toastRequestArgument))
                {
                    status = ForwardToGenericMessaging(toastRequestArgument);
                }
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Info($"Exception while HandleForegroundRequest. Message: {exception.Message}");
            }

            return status;
        }

        /// <summary>
        /// Forward GenericMessage Response to plugin
        /// </summary>
        /// <param name="argument">GenericMessage notification argument</param>
        /// <returns>True if GenericMessage Response processed successsfully</returns>
        public bool ForwardToGenericMessaging(string argument)
        {
            bool status = false;
            try
            {
                string request = PrepareNotificationInvokedRequest(argument);
                // A new RPC client is built for each forwarded message and addressed by this fixed
                // identifier.
                var rpcClient = new GarneVel.RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                string result = rpcClient.MakeRequest(request);

                // Success means only that some non-blank reply arrived; the reply is logged but
                // its content is not inspected.
                if (!string.IsNullOrWhiteSpace(result))
                {
                    status = true;
                }

                LogUtil.Logger.Info($"SendGenericMessagingPluginRequest response: {result}");
            }
            catch (Exception exception)
            {
                LogUtil.Logger.Info($"GenericMessageHandler: Exception while making plugin request. Type: {exception.GetType().FullName}, Message: {exception.Message}, Arg: {argument}");
            }

            return status;
        }

        private static string PrepareNotificationInvokedRequest(string argument)
        {
            // The argument is escaped as a single-quoted JSON string, so "?notificationId=5" gives
            // the payload {'arguments':'?notificationId=5'}. The outer serializer then embeds that
            // payload as a string value, yielding
            // {"contract":"SystemManagement.Messaging","command":"Forward-MessageInvocation","payload":"{'arguments':'?notificationId=5'}"}.
            string payload = "{'arguments':" + JsonConvert.ToString(argument, '\'') + "}";
            return JsonConvert.SerializeObject(new
            {
                contract = NotificationInvokedContractName,
                command = NotificationInvocationCommandName,
                payload
            });
        }

    }
}
