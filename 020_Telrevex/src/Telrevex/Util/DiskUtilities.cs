using System;
using System.IO;

namespace Telrevex.Util
{
    public static class DiskUtilities
    {
        /// <summary>
        /// Free bytes available on the drive that holds the given root ("C:" or a path).
        /// </summary>
        public static ulong AvailableDiskSpaceByAPI(string drive)
        {
            string root = drive;
            if (root.Length == 2 && root[1] == ':')
                root += Path.DirectorySeparatorChar;
            return (ulong)new DriveInfo(Path.GetPathRoot(Path.GetFullPath(root))).AvailableFreeSpace;
        }

        /// <summary>
        /// Deletes a file, using the \\?\ prefix on Windows for paths past MAX_PATH.
        /// </summary>
        public static void DeleteFileLongPath(string path)
        {
            if (Path.DirectorySeparatorChar == '\\' && path.Length >= 260 && !path.StartsWith(@"\\?\"))
                path = path.StartsWith(@"\\") ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path;
            if (File.Exists(path))
                File.Delete(path);
        }

        /// <summary>
        /// Deletes a directory and everything under it, clearing read-only files first.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
                return;
            foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(path, true);
        }

        public static void CopyFile(string source, string destination, bool overwrite)
        {
            File.Copy(source, destination, overwrite);
        }
    }
}
