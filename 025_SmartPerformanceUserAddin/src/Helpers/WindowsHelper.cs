/*
 * Static helpers for Windows path checks, plus three imports from user32 and Oleacc. ComparePath
 * and IsRootPath normalize their inputs and then compare strings ignoring case. IsEmptyFolder
 * walks a directory tree looking for any file, and IsSymbolicLink reads a directory's
 * reparse-point attribute.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;

namespace SmartPerformanceUserAddin.Helpers
{
    public static class WindowsHelper
    {
        #region Extern

        /// <summary>
        /// DefaultDllImportSearchPaths restricts loading of these DLLs to the System32 directory
        /// instead of the usual search order.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = @"GetForegroundWindow", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("Oleacc.dll", EntryPoint = @"GetProcessHandleFromHwnd", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        //hwnd是窗体句柄
        public static extern IntPtr GetProcessHandleFromHwnd(IntPtr h);
        
        [DllImport("user32.dll", EntryPoint = @"GetDesktopWindow", SetLastError = true)]
        [DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
        public static extern IntPtr GetDesktopWindow();

        #endregion

        /// <summary>
        /// Both paths have environment variables expanded, relative paths made absolute against the
        /// current directory and trailing separators removed, and are then compared ignoring case,
        /// so C:\Temp\ equals c:\temp. Include means the source is a proper ancestor of the target:
        /// C:\Data includes C:\Data\a.txt because the target starts with C:\Data\, but it does not
        /// include C:\Database, which lacks the separator. A path of just \ trims to empty and
        /// yields false.
        /// </summary>
        public static bool ComparePath(string sourcePath, string targetPath, PathRelation relation = PathRelation.Equal)
        {
            var srcPath = Environment.ExpandEnvironmentVariables(sourcePath);
            var dstPath = Environment.ExpandEnvironmentVariables(targetPath);
            srcPath =
                (Path.IsPathRooted(srcPath) ? srcPath : Path.GetFullPath(srcPath))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            dstPath =
                (Path.IsPathRooted(dstPath) ? dstPath : Path.GetFullPath(dstPath))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (string.IsNullOrWhiteSpace(srcPath) || string.IsNullOrWhiteSpace(dstPath))
            {
                return false;
            }
            switch (relation)
            {
                case PathRelation.Equal:
                    return srcPath.Equals(dstPath, StringComparison.OrdinalIgnoreCase);
                case PathRelation.Include:
                    return dstPath.StartsWith($@"{srcPath}{Path.DirectorySeparatorChar}",
                        StringComparison.OrdinalIgnoreCase);
                case PathRelation.EqualOrInclude:
                    return
                        srcPath.Equals(dstPath, StringComparison.OrdinalIgnoreCase) ||
                        dstPath.StartsWith($@"{srcPath}{Path.DirectorySeparatorChar}",
                            StringComparison.OrdinalIgnoreCase);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Compares the path with its own root, so C:\ and C: count as roots while C:\Windows does
        /// not. A path with no root, such as foo, returns false at the root check, and any
        /// exception from Path also yields false.
        /// </summary>
        public static bool IsRootPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }
            try
            {
                var root = Path.GetPathRoot(path).TrimEnd();
                if (string.IsNullOrWhiteSpace(root))
                {
                    return false;
                }
                var realPath = Path.IsPathRooted(path) ? path.TrimEnd() : Path.GetFullPath(path);
                return root.Equals(realPath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Counts a folder as empty when no file exists anywhere beneath it; nested empty folders
        /// do not make it non-empty. A missing folder is reported as empty, and so is one whose
        /// files cannot be listed for lack of access. Exceptions from listing subfolders are not
        /// caught here.
        /// </summary>
        public static bool IsEmptyFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return true;
            }
            try
            {
                var files = Directory.GetFiles(folder);
                if (files != null && files.Length > 0)
                {
                    return false;
                }
            }
            catch (UnauthorizedAccessException e)
            {
                LogUtil.Logger.Warn(e.Message);
                return true;
            }
            var folders = Directory.GetDirectories(folder);
            if (folders == null || folders.Length == 0)
            {
                return true;
            }
            // The recursion stops at the first subfolder tree that holds a file.
            foreach (var subFolder in folders)
            {
                if (!IsEmptyFolder(subFolder))
                {
                    return false;
                }
            }
            return true;
        }

        public static bool IsSymbolicLink(string folder)
        {
            var directoryInfo = new DirectoryInfo(folder);
            // Tests the ReparsePoint attribute, so junctions and other reparse points are reported
            // the same way as symbolic links.
            if ((directoryInfo.Attributes & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint)
            {
                LogUtil.Logger.Debug($"detect the path '{directoryInfo.FullName}' is a symbolic link");
                return true;
            }
            return false;
        }
    }
}
