using System;
using System.Collections.Generic;
using System.IO;

namespace Telrevex.Nls
{
    /// <summary>
    /// The strings of one resource file: lines "key=value", '#' starts a comment line.
    /// A key missing here is looked up in the fallback repository, if one is given; else null.
    /// </summary>
    public class StringRepository
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly StringRepository fallback;

        public StringRepository(string file) : this(file, null)
        {
        }

        public StringRepository(string file, StringRepository fallback)
        {
            this.fallback = fallback;
            string path = LanguageLoader.LocalPath(file);
            if (!File.Exists(path))
                throw new ResourceNotLoadedException("The resource file was not found: " + file);
            try
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string trimmedLine = line.Trim();
                    int equalsIndex = trimmedLine.IndexOf('=');
                    if (trimmedLine.Length == 0 || trimmedLine.StartsWith("#") || equalsIndex <= 0)
                        continue;
                    strings[trimmedLine.Substring(0, equalsIndex).Trim()] = trimmedLine.Substring(equalsIndex + 1).Trim();
                }
            }
            catch (IOException e)
            {
                throw new ResourceNotLoadedException("The resource file could not be read: " + file, e);
            }
        }

        public string this[string key]
        {
            get
            {
                if (key != null && strings.TryGetValue(key, out string value))
                    return value;
                return fallback?[key];
            }
        }
    }
}
