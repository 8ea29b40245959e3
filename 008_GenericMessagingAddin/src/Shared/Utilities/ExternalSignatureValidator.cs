using System;
using System.IO;

namespace GenericMessagingAddin.Shared.Utilities
{
    /// <summary>
    /// Holds the checks that tell whether a file (a binary, or a signed XML file) comes from a
    /// trusted signer; the add-in sets them once at start.
    /// </summary>
    public static class ExternalSignatureValidator
    {
        private static Func<FileInfo, bool> _fileCheck;
        private static Func<FileInfo, bool> _xmlFileCheck;

        public static bool IsConfigured()
        {
            return _fileCheck != null && _xmlFileCheck != null;
        }

        public static void Configure(Func<FileInfo, bool> fileCheck, Func<FileInfo, bool> xmlFileCheck)
        {
            _fileCheck = fileCheck;
            _xmlFileCheck = xmlFileCheck;
        }
    }
}
