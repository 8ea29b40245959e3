using System;

namespace Evritra.LdeApi.Core.Attributes
{
    /// <summary>
    /// Gives an error component the name that the older logs wrote for it, where it differs from
    /// its Description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class LegacyLogErrorAttribute : Attribute
    {
        public LegacyLogErrorAttribute(string legacyLogError)
        {
            LegacyLogError = legacyLogError;
        }

        /// <summary>
        /// The error name as the older logs wrote it.
        /// </summary>
        public string LegacyLogError { get; }
    }
}
