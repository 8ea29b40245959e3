using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;

namespace Rendavan.Util
{
    /// <summary>
    /// Checks on programs before they are started.
    /// </summary>
    public static class ProcessLauncher
    {
        /// <summary>
        /// True when the file exists and carries an Authenticode signature whose certificate chain is trusted.
        /// </summary>
        public static bool ValidateExecutable(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (var certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(path)))
                using (var chain = new X509Chain())
                {
                    return chain.Build(certificate);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
