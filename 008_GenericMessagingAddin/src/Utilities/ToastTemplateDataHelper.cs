/*
 * Adds tracking parameters to the action arguments of messages, so that a later click can report
 * its area and location. Notification-center add requests get ClickArea and ShowLocation on the
 * body and each button. Toast template XML gets activationType, notificationId, ClickArea and
 * optionally ShowLocation and SessionId on the toast launch and action arguments. Both entry
 * points do nothing unless ToastMetricsHelper enables enhancement for the message id. Every
 * rewrite goes through AddParameter, which treats protocol URIs and other arguments separately,
 * overwrites keys that already exist, and returns the original string on any failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.PayloadTypes;
using static GenericMessagingAddin.Shared.Telemetry.EventFactory;
using GenericMessagingAddin.Utilities;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Utilities
{
    /// <summary>
    /// Stateless; every member is static.
    /// </summary>
    public class ToastTemplateDataHelper
    {
        /// <summary>
        /// Edits the request in place. "VantageMessageCenter" is the same literal that
        /// SendMessageClickedMetrics uses to skip its 5-second wait. Exceptions are logged and
        /// swallowed.
        /// </summary>
        public static void EnhanceAddNotificationRequest(PayloadTypes.NotificationCenterContract.AddNotificationRequest request)
        {
            try
            {
                if (request == null || !ToastMetricsHelper.GetInstance().IsEnhanceActionArgumentEnabled(request.Id))
                {
                    return;
                }

                // update request actions
                if (request.Actions != null && request.Actions.Body != null)
                {
                    var bodyParaDic = new Dictionary<string, string>();
                    bodyParaDic.Add("ClickArea", "Content");
                    bodyParaDic.Add("ShowLocation", "VantageMessageCenter");
                    // A null parameter gets a fixed query string whatever the action type is. An
                    // empty parameter or a missing Type is returned unchanged by AddParameter.
                    request.Actions.Body.Parameter = request.Actions.Body.Parameter == null
                        ? "ClickArea=Content&ShowLocation=VantageMessageCenter"
                        : AddParameter(request.Actions.Body.Parameter, request.Actions.Body.Type, bodyParaDic);
                }

                if (request.Actions != null && request.Actions.Buttons != null)
                {
                    foreach (var button in request.Actions.Buttons)
                    {
                        var buttonParaDic = new Dictionary<string, string>();
                        buttonParaDic.Add("ClickArea", "Button");
                        buttonParaDic.Add("ShowLocation", "VantageMessageCenter");
                        // Each button is handled the same way as the body, but with ClickArea
                        // "Button".
                        button.Parameter = button.Parameter == null ? 
                            "ClickArea=Button&ShowLocation=VantageMessageCenter"
                            : AddParameter(button.Parameter, button.Type, buttonParaDic);
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("EnhanceAddNotificationRequest error: " + ex.Message);
            }
        }

        /// <summary>
        /// Rewrites message.TemplateData only if the XML parses. The changed document is written
        /// back through InnerXml, and a parse error leaves the text untouched. The optional
        /// showLocation is added only when non-blank.
        /// </summary>
        public static void EnhanceTemplateArguments(Message message, string showLocation = null)
        {
            if (message == null || !ToastMetricsHelper.GetInstance().IsEnhanceActionArgumentEnabled(message.Id))
            {
                return;
            }

            // Maps an element name to the attribute that holds its arguments: toast→launch,
            // action→arguments.
            var argumentKeys = new Dictionary<string, string>
                {
                    {"toast", "launch"},
                    {"action", "arguments"},
                };

            try
            {
                var document = new System.Xml.XmlDocument();
                document.LoadXml(message.TemplateData);
                // Each top-level node starts a recursive walk, so nested action elements are
                // reached too.
                foreach (var node in document.ChildNodes)
                {
                    UpdateTemplateArguments(node as System.Xml.XmlNode, argumentKeys, message, showLocation);
                }

                message.TemplateData = document.InnerXml;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("EnhanceTemplateArguments failed in an unexpected way, ErrMsg:" + ex.Message);
            }
        }

        /// <summary>
        /// Depth-first walk that matches element names case-insensitively. It changes the arguments
        /// attribute only when the element also has an activationType attribute.
        /// </summary>
        private static void UpdateTemplateArguments(System.Xml.XmlNode node, Dictionary<string, string> argumentKeys, Message message, string showLocation)
        {
            foreach (var nodeName in argumentKeys.Keys)
            {
                if (nodeName.Equals(node.Name, StringComparison.OrdinalIgnoreCase))
                {
                    var activeType = node.Attributes["activationType"];
                    if (activeType != null)
                    {
                        var launch = node.Attributes[argumentKeys[nodeName]];
                        if (launch != null)
                        {
                            var dictionary = new Dictionary<string, string>();
                            dictionary.Add("activationType", activeType.Value);
                            dictionary.Add("notificationId", message.Id.ToString());
                            // The element name sets the click area: toast gives "Content", action
                            // gives "Button".
                            var clickArea = (nodeName == "toast" ? "Content" : (nodeName == "action" ? "Button" : "Unknown"));
                            dictionary.Add("ClickArea", clickArea);
                            if (!string.IsNullOrWhiteSpace(showLocation))
                            {
                                dictionary.Add("ShowLocation", showLocation);
                            }

                            if (!string.IsNullOrWhiteSpace(message.SessionId))
                            {
                                dictionary.Add("SessionId", message.SessionId);
                            }

                            // The activation type decides the rewrite; for example, activationType
                            // "foreground" with launch "id=7" gives
                            // "id=7&activationType=foreground&notificationId=…&ClickArea=Content".
                            launch.Value = AddParameter(launch.Value, activeType.Value, dictionary);
                        }
                    }
                }
            }

            foreach (var childNode in node.ChildNodes)
            {
                UpdateTemplateArguments(childNode as System.Xml.XmlNode, argumentKeys, message, showLocation);
            }
        }

        /// <summary>
        /// Returns originalPara untouched when it or activeType is empty, or when there is nothing
        /// to add. "protocol", matched case-insensitively, is rewritten as a URI; every other type,
        /// such as foreground or background, is merged as a plain query string.
        /// </summary>
        private static string AddParameter(string originalPara, string activeType, Dictionary<string, string> dicParameters)
        {
            if (string.IsNullOrEmpty(originalPara) || string.IsNullOrEmpty(activeType) || dicParameters.Count <= 0)
            {
                return originalPara;
            }
            if ("protocol".Equals(activeType, StringComparison.OrdinalIgnoreCase))
            {
                return AddParameterForProtocol(originalPara, dicParameters);
            }
            else
            {
                return AddParameterForNotProtocol(originalPara, dicParameters);
            }
        }

        /// <summary>
        /// Splits at the first '?', keeps the prefix including '?', and merges into the rest;
        /// without '?' the whole string is treated as the query. For example, "page?x=1" plus
        /// ClickArea=Button gives "page?x=1&amp;ClickArea=Button". Existing keys keep their place
        /// and are overwritten, while new keys are appended.
        /// </summary>
        private static string AddParameterForNotProtocol(string originalPara, Dictionary<string, string> dicParameters)
        {
            try
            {
                // Arguments that the helper says cannot take key=value pairs are returned
                // unchanged.
                if (!ToastActionArgumentHelper.CanAppendKeyValueParametersForNotProtocol(originalPara))
                {
                    LogUtil.Logger.Info($"original Parameter can not append key value parameters. protocol: {originalPara}");
                    return originalPara;
                }
                int indexOfQuestionMark = originalPara.IndexOf('?');
                string partAfterQuestionMark = indexOfQuestionMark >= 0 ? originalPara.Substring(indexOfQuestionMark + 1) : originalPara;
                string partBeforeQuestionMarkWithSign = indexOfQuestionMark >= 0 ? originalPara.Substring(0, indexOfQuestionMark + 1) : string.Empty;

                // Escaping first means ParseQueryString's URL decoding gives back the original
                // text, so for example a literal '+' does not become a space.
                var queryParams = System.Web.HttpUtility.ParseQueryString(EscapeQueryString(partAfterQuestionMark));
                foreach (var kvPair in dicParameters)
                {
                    queryParams[kvPair.Key] = kvPair.Value;
                }

                // The collection's ToString URL-encodes the values; unescaping returns them in
                // readable form.
                string newQueryString = System.Uri.UnescapeDataString(queryParams.ToString());
                string result = partBeforeQuestionMarkWithSign + newQueryString;
                LogUtil.Logger.Info($"original parameter: {originalPara}, result: {result}");
                return result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"AddParameterForNotProtocol error. orginal parameter: {originalPara}, error: {ex.Message}");
            }
            return originalPara;
        }

        /// <summary>
        /// Applies only to arguments that pass both ToastActionArgumentHelper checks. The string is
        /// parsed as a Uri, the new pairs are merged into its query, and the Uri is rebuilt with
        /// UriBuilder; for example, query "id=5" becomes "id=5&amp;ClickArea=Content". Errors are
        /// logged and return the original.
        /// </summary>
        private static string AddParameterForProtocol(string originalProtocol, Dictionary<string, string> dicParameters)
        {
            try
            {
                if (!ToastActionArgumentHelper.IsValidProtocolCommand(originalProtocol))
                {
                    LogUtil.Logger.Info($"originalProtocol is not valid protocol. protocol: {originalProtocol}");
                    return originalProtocol;
                }
                if (!ToastActionArgumentHelper.CanAppendKeyValueParametersForProtocol(originalProtocol))
                {
                    LogUtil.Logger.Info($"originalProtocol can not append key value parameters. protocol: {originalProtocol}");
                    return originalProtocol;
                }
                
                var uri = new Uri(originalProtocol);
                // Uri.Query keeps its leading '?', which is trimmed off before parsing.
                var queryParams = System.Web.HttpUtility.ParseQueryString(EscapeQueryString(uri.Query.TrimStart(new char[] { '?' })));
                foreach (var kvPair in dicParameters)
                {
                    queryParams[kvPair.Key] = kvPair.Value;
                }

                var newQueryString = queryParams.ToString();

                // UriBuilder keeps the scheme, host and path and replaces only the query.
                var builder = new System.UriBuilder(uri)
                {
                    Query = newQueryString,
                };
                // The whole rebuilt URI is unescaped, so percent-encoding outside the query is
                // decoded as well.
                string result = System.Uri.UnescapeDataString(builder.ToString());
                LogUtil.Logger.Info($"original parameter: {originalProtocol}, result: {result}");
                return result;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"AddParameterForProtocol error. orginal parameter: {originalProtocol}, error: {ex.Message}");
            }
            return originalProtocol;
        }

        /// <summary>
        /// Hides '&amp;' and '=' behind random markers while EscapeDataString runs, then puts them
        /// back, so only the text between separators is escaped. For example, "a=b c&amp;d=e"
        /// becomes "a=b%20c&amp;d=e". New markers per call make a clash with the input text
        /// unlikely.
        /// </summary>
        private static string EscapeQueryString(string queryString)
        {
            string ampersandMarker = "__TEMP__" + Guid.NewGuid().ToString("N").Substring(0, 8) + "__TEMP__";
            string equalsMarker = "__TEMP__" + Guid.NewGuid().ToString("N").Substring(0, 8) + "__TEMP__";
            return System.Uri.EscapeDataString(queryString
                .Replace("&", ampersandMarker)
                .Replace("=", equalsMarker))
                .Replace(ampersandMarker, "&")
                .Replace(equalsMarker, "=");
        }

    }
}
