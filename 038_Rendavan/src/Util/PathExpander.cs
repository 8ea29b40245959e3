using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Rendavan.Util
{
    /// <summary>
    /// Expands the path names that package descriptors use: %WINDOWS% (the Windows folder),
    /// %PACKAGEPATH% (the package folder, the working directory while a package is installed),
    /// %PROGRAMFILES%, %SYSTEM% and any environment variable.
    /// </summary>
    public static class PathExpander
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, uint cchBuffer);

        /// <summary>
        /// Replaces each %NAME% of text by its value; folder names end in a backslash. Unknown
        /// names stay as they are.
        /// </summary>
        public static string substitute(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            return Regex.Replace(text, "%([^%\\s]+)%", m =>
            {
                string value = GetValue(m.Groups[1].Value);
                return value ?? m.Value;
            });
        }

        public static string getExpandedPath(string path)
        {
            return getExpandedPath(path, false);
        }

        /// <summary>
        /// substitute() of path; a command line also loses its quotation marks, so that its program
        /// and arguments can be split at the blanks.
        /// </summary>
        public static string getExpandedPath(string path, bool isCommandLine)
        {
            if (path == null)
            {
                return null;
            }
            string expanded = substitute(path);
            if (isCommandLine)
            {
                expanded = expanded.Replace("\"", string.Empty);
            }
            // A folder value ends in a separator, so "%WINDOWS%\x" gives a doubled one.
            return expanded.Replace("\\\\", "\\").Trim();
        }

        /// <summary>
        /// The 8.3 form of an existing path, else the path itself.
        /// </summary>
        public static string ConvertToShortPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            try
            {
                StringBuilder shortPath = new StringBuilder(1024);
                uint length = GetShortPathName(path, shortPath, (uint)shortPath.Capacity);
                if (length > 0 && length < shortPath.Capacity)
                {
                    return shortPath.ToString();
                }
            }
            catch (Exception)
            {
                // No kernel32 here (Mono on Linux): the long form stands.
            }
            return path;
        }

        private static string GetValue(string name)
        {
            switch (name.ToUpperInvariant())
            {
                case "WINDOWS":
                    return WithSeparator(System.Environment.GetEnvironmentVariable("WINDIR") ?? System.Environment.GetEnvironmentVariable("SystemRoot") ?? Path.GetDirectoryName(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System)));
                case "SYSTEM":
                    return WithSeparator(System.Environment.GetFolderPath(System.Environment.SpecialFolder.System));
                case "PACKAGEPATH":
                    return WithSeparator(System.Environment.CurrentDirectory);
                case "PROGRAMFILES":
                    return WithSeparator(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles));
                default:
                    return System.Environment.GetEnvironmentVariable(name);
            }
        }

        private static string WithSeparator(string folder)
        {
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            return folder.EndsWith("\\") || folder.EndsWith("/") ? folder : folder + "\\";
        }
    }
}
