/*
 * Makes sure a directory exists and returns true when it already existed or was created; creation
 * exceptions are swallowed and the final Directory.Exists decides.
 */
using System.IO;
namespace GenericMessagingAddin.Utilities
{
    public class DirectoryHelper
    {
        public static bool CreateDirectory(string dir)
        {
            try
            {
                if (Directory.Exists(dir))
                {
                    return true;
                }
                Directory.CreateDirectory(dir);
            }
            catch { }
            return Directory.Exists(dir);
        }
    }
}
