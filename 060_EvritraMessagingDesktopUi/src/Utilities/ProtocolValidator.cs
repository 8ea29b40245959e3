/*
 * Checks a launch string against a whitelist of protocol prefixes that the settings agent supplies
 * once, in the static constructor; a string passes when it starts with any listed entry, ignoring
 * case.
 */
using System;
using System.Collections.Generic;

namespace Evritra.Messaging.Desktop.Ui.Utilities
{
    public class ProtocolValidator
    {
        private static readonly List<string> ValidProtocols;
        static ProtocolValidator()
        {
            ValidProtocols = SLRecs.SLRecsSettingsAgent.GetInstance().GetProtocolWhiteList();
        }

        /// <summary>
        /// Determines whether [is valid protocol] [the specified protocol].
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <returns></returns>
        public static bool IsValidProtocol(string protocol)
        {
            foreach (var validProtocol in ValidProtocols)
            {
                // Prefix match only, so the rest of the string after a matching entry is never
                // examined.
                if (protocol.StartsWith(validProtocol, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
