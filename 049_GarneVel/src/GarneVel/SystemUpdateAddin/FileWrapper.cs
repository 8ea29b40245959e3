using System.IO;

namespace GarneVel.SystemUpdateAddin
{
    /// <summary>
    /// IFileWrapper over System.IO.File.
    /// </summary>
    public class FileWrapper : IFileWrapper
    {
        public bool Exists(string filePath) => File.Exists(filePath);

        public void Delete(string updateScheduleXmlPath) => File.Delete(updateScheduleXmlPath);

        public void Copy(string path, string destFileName, bool overwrite) => File.Copy(path, destFileName, overwrite);

        public FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) => File.Open(path, mode, access, share);
    }
}
