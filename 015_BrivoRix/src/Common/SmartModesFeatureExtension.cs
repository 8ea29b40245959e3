/*
 * Converts a feature's enum name to camelCase by lowercasing only the first character, so
 * AutoPromptVPN becomes autoPromptVPN.
 */
using System;

namespace BrivoRix.Common
{
    public static class SmartModesFeatureExtension
    {
        public static string ToJsonFormat(this SmartModesFeature feature)
        {
            var name = feature.ToString();
            if (name.Length > 0)
            {
                return name.Substring(0, 1).ToLowerInvariant() + name.Substring(1);
            }
            return name;
        }
    }
}
