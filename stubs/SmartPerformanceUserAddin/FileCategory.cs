// Part of the stand-in for the storage engine SmartUtilitySDK (the maker's library, not served here),
// used by 025_SmartPerformanceUserAddin: sorts a file into a category and a type by its extension.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SmartUtilitySDK
{
    internal static class FileCategory
    {
        public const string Others = "Others";

        private static readonly Dictionary<string, string[]> Extensions = new Dictionary<string, string[]>
        {
            { "Documents", new[] { "doc", "docx", "pdf", "txt", "rtf", "odt", "xls", "xlsx", "csv", "ppt", "pptx", "md", "xps" } },
            { "Pictures", new[] { "jpg", "jpeg", "png", "gif", "bmp", "tif", "tiff", "heic", "webp", "svg", "raw", "ico" } },
            { "Videos", new[] { "mp4", "avi", "mkv", "mov", "wmv", "flv", "webm", "m4v", "mpg", "mpeg" } },
            { "Music", new[] { "mp3", "wav", "flac", "aac", "ogg", "wma", "m4a" } },
            { "Compressed", new[] { "zip", "rar", "7z", "gz", "tar", "bz2", "xz", "cab", "iso" } },
            { "Apps", new[] { "exe", "msi", "appx", "msix", "dll" } },
        };

        /// <summary>Every category name, "Others" last.</summary>
        public static IEnumerable<string> All => Extensions.Keys.Concat(new[] { Others });

        /// <summary>The extension without its dot; "File" for a file that has none.</summary>
        public static string TypeOf(string path)
        {
            string extension = Path.GetExtension(path).TrimStart('.');
            return extension.Length == 0 ? "File" : extension;
        }

        public static string Of(string path)
        {
            string type = TypeOf(path).ToLowerInvariant();
            foreach (var pair in Extensions)
            {
                if (pair.Value.Contains(type))
                {
                    return pair.Key;
                }
            }
            return Others;
        }
    }
}
