/*
 * Lists the files in a directory that match one search pattern.
 */
namespace Common.IOWrappers
{
    public interface IDirectoryWrapper
    {
        string[] GetFiles(string path, string searchPatterns);   
    }
}
