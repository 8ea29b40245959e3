// Part of the stand-in for the storage engine SmartUtilitySDK (the maker's library, not served here),
// used by 025_SmartPerformanceUserAddin: lists the files under a folder, skipping links and folders
// it may not read, and stops when asked to.
using System;
using System.Collections.Generic;
using System.IO;

namespace SmartUtilitySDK
{
    internal static class FileWalker
    {
        /// <summary>Gives a drive letter ("C") as its root ("C:\"); any other entry as it is.</summary>
        public static string RootOf(string entry, string type)
        {
            if (!string.Equals(type, "Folder", StringComparison.OrdinalIgnoreCase) && entry.Length == 1)
            {
                return entry + ":" + Path.DirectorySeparatorChar;
            }
            return entry;
        }

        /// <summary>Null when stopped before the end.</summary>
        public static List<FileInfo> Walk(string root, Func<bool> stopped)
        {
            var files = new List<FileInfo>();
            var folders = new Stack<DirectoryInfo>();
            folders.Push(new DirectoryInfo(root));
            while (folders.Count > 0)
            {
                if (stopped())
                {
                    return null;
                }
                DirectoryInfo folder = folders.Pop();
                try
                {
                    foreach (FileSystemInfo entry in folder.EnumerateFileSystemInfos())
                    {
                        if ((entry.Attributes & FileAttributes.ReparsePoint) != 0)
                        {
                            continue;
                        }
                        if (entry is DirectoryInfo sub)
                        {
                            folders.Push(sub);
                        }
                        else if (entry is FileInfo file)
                        {
                            files.Add(file);
                        }
                    }
                }
                catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException || ex is System.Security.SecurityException)
                {
                }
            }
            return files;
        }

        /// <summary>Total size of the files under a folder; 0 when it is missing.</summary>
        public static long SizeOf(string root)
        {
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
            {
                return 0;
            }
            long size = 0;
            foreach (FileInfo file in Walk(root, () => false))
            {
                size += file.Length;
            }
            return size;
        }
    }
}
