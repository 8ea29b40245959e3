using System.Collections.Generic;
using Evritra.VantageService.Utilities;

namespace Telrevex.Util
{
    public static class EnvironmentUtilities
    {
        private static readonly object cacheLock = new object();

        /// <summary>
        /// Files whose checksum failed in this run, by local path, with the checksum found and the package title.
        /// </summary>
        public static Dictionary<string, KeyValuePair<string, string>> CrcFailedFiles { get; } = new Dictionary<string, KeyValuePair<string, string>>();

        public static void RecordCrcFailedFileInCache(string localPath, string localCrc, string title)
        {
            lock (cacheLock)
            {
                CrcFailedFiles[localPath] = new KeyValuePair<string, string>(localCrc, title);
            }
            LogUtil.Logger.Warn("CRC check failed for " + localPath + " (" + title + "), crc: " + localCrc);
        }
    }
}
