using System;

namespace Telrevex.Nls
{
    /// <summary>
    /// No language folder could be chosen for the user interface strings.
    /// </summary>
    public class LanguageNotFoundException : Exception
    {
        public LanguageNotFoundException(string message) : base(message)
        {
        }

        public LanguageNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
