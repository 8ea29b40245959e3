/*
 * Checks toast action arguments. IsValidProtocolCommand tests a scheme:command form. The two
 * CanAppend methods check that any existing query part is made only of key=value pairs joined by
 * '&', using IsValidKeyValueFormat for each pair. Every public method catches exceptions,
 * including those from a null input, and returns false.
 */
using System;
using System.Text.RegularExpressions;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Utilities
{
    public class ToastActionArgumentHelper
    {
        public static bool IsValidProtocolCommand(string input)
        {
            try 
            {
                Match match = Regex.Match(input, @"^(?<scheme>[a-z][a-z\d+\-.]*?)(?<separator>://|:)(?<command>[^\s?]*)(?:\?(?<params>.*))?$", 
                    RegexOptions.IgnoreCase);
                
                if (!match.Success)
                {
                    return false;
                }
                
                string scheme = match.Groups["scheme"].Value;
                string separator = match.Groups["separator"].Value;
                string command = match.Groups["command"].Value;
                
                if (scheme.Length == 1 && char.IsLetter(scheme[0]) && separator == ":")
                {
                    return false;
                }
                
                if (!string.IsNullOrEmpty(command))
                {
                    return Regex.IsMatch(command, @"^[a-zA-Z&]", RegexOptions.IgnoreCase);
                }
                
                return true;
            }
            catch (Exception ex) 
            {
                LogUtil.Logger.Error($"{nameof(IsValidProtocolCommand)} failed. para: {input}, error: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Example: "page?a=1&amp;b=2" is true. "page" is false, because with no '?' the whole
        /// argument is checked as a pair and has no '='. Empty segments from "&amp;&amp;" are
        /// skipped, but a leading or trailing '&amp;' is rejected.
        /// </summary>
        public static bool CanAppendKeyValueParametersForNotProtocol(string argument)
        {
            try
            {
                if (string.IsNullOrEmpty(argument))
                    return false;
                
                if (argument.StartsWith("&"))
                    return false;
                
                if (argument.EndsWith("&"))
                    return false;
                
                int questionMarkIndex = argument.IndexOf('?');
                string paramsPart = argument;
                if (questionMarkIndex >= 0)
                {
                    paramsPart = argument.Substring(questionMarkIndex + 1);
                }
                
                string[] pairs = paramsPart.Split('&');
                
                foreach (var pair in pairs)
                {
                    if (string.IsNullOrEmpty(pair))
                        continue;
                        
                    if (!IsValidKeyValueFormat(pair))
                    {
                        return false;
                    }
                }
                
                return true;
            }
            catch (Exception ex) 
            {
                LogUtil.Logger.Error($"{nameof(CanAppendKeyValueParametersForNotProtocol)} failed. input: {argument}, error: {ex.Message}");
            }
            return false;
        }

        public static bool CanAppendKeyValueParametersForProtocol(string protocol)
        {
            try 
            {
                if (ContainsInvalidFormat(protocol))
                {
                    return false;
                }

                if (protocol.Contains("?"))
                {
                    int paramStartIndex = protocol.IndexOf('?');
                    string paramString = protocol.Substring(paramStartIndex + 1);
                    string[] pairs = paramString.Split('&');
                    foreach (var pair in pairs)
                    {
                        if (string.IsNullOrEmpty(pair))
                            continue;
                            
                        if (!IsValidKeyValueFormat(pair))
                        {
                            return false;
                        }
                    }
                    return true;             
                }

                return !protocol.Contains("=");
            }
            catch (Exception ex) 
            {
                LogUtil.Logger.Error($"{nameof(CanAppendKeyValueParametersForProtocol)} failed. input: {protocol}, error: {ex.Message}");
            }
            return false;
        }
        
        /// <summary>
        /// Rejects the doubled or adjacent separators that would produce empty or misplaced
        /// parameters, such as "a=1&amp;&amp;b=2" or "x??a=1".
        /// </summary>
        private static bool ContainsInvalidFormat(string protocol)
        {
            if (protocol.Contains("&&"))
                return true;
                
            if (protocol.Contains("??"))
                return true;
                
            if (protocol.Contains("?&"))
                return true;
                
            if (protocol.Contains("&?"))
                return true;
                
            return false;
        }
        
        /// <summary>
        /// Everything after the first '=' is the value, so "a=1=2" is valid with value "1=2". The
        /// key must start with a letter or underscore, so "1a=x" fails. An empty value such as "a="
        /// is allowed.
        /// </summary>
        private static bool IsValidKeyValueFormat(string parameter)
        {
            int equalSignIndex = parameter.IndexOf('=');
            if (equalSignIndex <= 0)
            {
                return false;
            }
            
            string key = parameter.Substring(0, equalSignIndex);
            string value = parameter.Substring(equalSignIndex + 1);

            if (string.IsNullOrEmpty(key))
                return false;
            
            Regex keyPattern = new Regex(@"^[a-zA-Z_][a-zA-Z0-9_-]*$");
            if (!keyPattern.IsMatch(key))
                return false;
            
            if (value.Contains("?") || value.Contains("&"))
                return false;
                
            return true;
        }
    }
}
