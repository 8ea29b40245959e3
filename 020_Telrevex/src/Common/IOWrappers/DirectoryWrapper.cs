/*
 * Passes file lookups straight to Directory.GetFiles, behind IDirectoryWrapper, so another
 * implementation can be substituted.
 */
using System.IO;

namespace Common.IOWrappers
{
    public class DirectoryWrapper : IDirectoryWrapper
    {
        public string[] GetFiles(string path, string searchPatterns)
        {
            return Directory.GetFiles(path, searchPatterns);
        }
    }
}
