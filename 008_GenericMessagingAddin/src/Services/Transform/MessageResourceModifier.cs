/*
 * Fills in placeholders in a message's TemplateData, changing the message in place. Each resource
 * item's key is first wrapped in percent signs, then [SerialNumber] and [FamilyName] are replaced
 * with values from the machine information. Each replacement matches ignoring case and
 * HTML-encodes the value it inserts. Any exception is logged and gives false, and substitutions
 * already applied stay on the message.
 */
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Repositories.Resources;
using GenericMessagingAddin.Shared.CoreTypes.Contracts.SystemInformation.MachineInformation;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Evritra.VantageService.Utilities.StringUtil;

namespace GenericMessagingAddin.Services.Transform
{
    public static class MessageResourceModifier
    {
        const string SerialNumberPlaceHolder = "[SerialNumber]";
        const string FamilyNamePlaceHolder = "[FamilyName]";

        public static bool ResolveResource(IEnumerable<ResourceItem> substitutions, Message message, MachineInformation machineInfo)
        {
            try
            {
                if (substitutions != null && substitutions.Any())
                {
                    foreach (var substitution in substitutions)
                    {
                        // A key that already starts and ends with % is used as it is, while any
                        // other key is wrapped, so key Name matches %Name%.
                        if (substitution.Key.StartsWith("%", StringComparison.InvariantCultureIgnoreCase) && substitution.Key.EndsWith("%", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Substitutions run in sequence on the updated text, so a later key
                            // can match text inserted by an earlier one.
                            message.TemplateData = ReplaceString(message.TemplateData, substitution.Key ?? "", substitution.Value);
                        }
                        else
                        {
                            message.TemplateData = ReplaceString(message.TemplateData, "%" + substitution.Key + "%", substitution.Value);
                        }
                    }
                }

                // Null TemplateData, or a null machineInfo when a placeholder is present, throws
                // and ends in the catch, which returns false.
                if (message.TemplateData.Contains(SerialNumberPlaceHolder, StringComparison.InvariantCultureIgnoreCase))
                {
                    message.TemplateData = ReplaceString(message.TemplateData, SerialNumberPlaceHolder, machineInfo.SerialNumber);
                }

                if (message.TemplateData.Contains(FamilyNamePlaceHolder, StringComparison.InvariantCultureIgnoreCase))
                {
                    message.TemplateData = ReplaceString(message.TemplateData, FamilyNamePlaceHolder, machineInfo.Family);
                }

                Logger.Info("MessageResourceModifier: Successfully resolve resources.");
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("MessageResourceModifier: Exception while resolving resource for message. ErrMsg: " + ex.Message);
                return false;
            }
        }

        static string ReplaceString(string sourceString, string matchString, string replaceWith)
        {
            // HtmlEncode escapes markup characters, so a value of A&B is inserted as A&amp;B.
            string encodedReplaceWith = HttpUtility.HtmlEncode(replaceWith);
            // Regex.Escape makes the placeholder match literally, brackets and % included. The
            // MatchEvaluator inserts the value verbatim, so a $1 in it is not read as a group
            // reference.
            return Regex.Replace(sourceString, Regex.Escape(matchString), m => encodedReplaceWith, RegexOptions.IgnoreCase);
        }
    }
}
