/*
 * Gathers LDE scan log JSON files from two directories, parses them into log history records,
 * filters them and converts them to the client model. GetLogHistory scans the user and
 * system-or-admin directories at the same time, each on its own task. Within each directory, files
 * are read in parallel and added to one shared ConcurrentBag. For each directory, only the 1000
 * newest files are considered, going by the timestamp in the file name, and a file is read only if
 * its name matches the pattern, it is not a reparse point and it is no larger than MaxLogSize.
 * GetLogHistoryFromScanDate narrows that result to logs whose iterations started at scan dates
 * held by the settings manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Evritra.LdeApi.Core.Models;
using NormeVik.Core.Services;
using LdeApiJsonObjects = Evritra.LdeApi.Core.JsonObjects;
using NormeVik.Core.Factories;
using Newtonsoft.Json;
using Evritra.LdeApi.Core.Utils;
using Evritra.LdeApi.Core.Mappers;
using NormeVik.Core.Constants;

namespace NormeVik.LdeApi.Manager.Services
{
    public class LogHistoryService
    {
        /// <summary>
        /// Largest log file that will be read, in bytes: 10485760 is 10 × 1024 × 1024, so 10 MiB. A
        /// file of exactly this size is still read.
        /// </summary>
        public static readonly int MaxLogSize = 10485760;

        private static readonly string _dateTimeFromFileNamePattern = "yyyy-M-d_H-m-s";
        /// <summary>
        /// Accepts names made of two segments that each end in an underscore, then a date part,
        /// then ".json", ignoring case. The date part is a four-digit year, then month and day of
        /// one or two digits joined by hyphens, then an underscore, then hour, minute and second of
        /// one or two digits joined by hyphens. The captured "datetime" group is what
        /// _dateTimeFromFileNamePattern parses.
        /// </summary>
        private static readonly Regex _fileNameRegex = new Regex(@"^(?:[^_]+_){2}(?<datetime>\d{4}(-\d{1,2}){2}_(\d{1,2}-){2}\d{1,2})\.json$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Upper limit on how many files are taken from each directory, so both directories
        /// together give at most 2000 candidates.
        /// </summary>
        private static readonly int _maxNumberOfLogsToSearch = 1000;
        
        private readonly IFileSystem _fileSystem;
        private readonly string _systemOrAdminLogPath;
        private readonly string _userLogPath;
        private readonly IAddinSettingsManager _addinSettingsManager;
        /// <summary>
        /// Passing null for fileSystem or addinSettingsManager makes the service use the real file
        /// system and the default settings implementation, so tests can supply their own.
        /// </summary>
        public LogHistoryService(string systemOrAdminLogPath, string userLogPath, IFileSystem fileSystem = null, IAddinSettingsManager addinSettingsManager = null)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            LoggerFactory.Info<LogHistoryService>($"systemOrAdminLogPath: [{systemOrAdminLogPath}], userLogPath: [{userLogPath}]");
            _systemOrAdminLogPath = systemOrAdminLogPath;
            _userLogPath = userLogPath;

            _fileSystem = fileSystem ?? new FileSystem();

            _addinSettingsManager = addinSettingsManager ?? new VantageServiceSettingsUtils();

            LoggerFactory.Info<LogHistoryService>("End");
        }

        public async Task<List<LogHistory>> GetLogHistoryFromScanDate(LogHistoryFilters logHistoryFilters)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            LoggerFactory.Info<LogHistoryService>($"logHistoryFilters: [{JsonConvert.SerializeObject(logHistoryFilters)}]");

            // The settings manager turns the requested count into a total and a set of scan dates.
            // The total replaces NumberOfLog on the caller's filter object before the full history
            // is loaded with it.
            var (totalScanDate, scanDates) = _addinSettingsManager.GetScanDates(logHistoryFilters.NumberOfLog);
            logHistoryFilters.NumberOfLog = totalScanDate;

            var logHistoryList = await GetLogHistory(logHistoryFilters);
            // A log is kept if any of its iterations has a start time which, formatted in the ISO
            // 8601 form without separators, is one of the scan dates. A null result from
            // GetLogHistory passes through as null.
            var checkedList = logHistoryList?.Where(log =>
                log.Iterations.Any(iteration => scanDates.Contains(iteration.StartTime.ToString(MapperConstants.ISO_8601_DATE_FORMAT_WITHOUT_SEPARATOR, CultureInfo.InvariantCulture)))).ToList();
            LoggerFactory.Debug<LogHistoryService>($"Filtered {checkedList?.Count ?? 0} logs.");

            LoggerFactory.Info<LogHistoryService>("End");
            return checkedList;
        }

        public async Task<List<LogHistory>> GetLogHistory(LogHistoryFilters logHistoryFilters)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            LoggerFactory.Info<LogHistoryService>($"logHistoryFilters: [{JsonConvert.SerializeObject(logHistoryFilters)}]");
            // Shared by both directory scans and by every parallel file parse inside them, so it
            // has to be a thread-safe collection. The order in which items end up in it is not
            // fixed.
            ConcurrentBag<LdeApiJsonObjects.LogHistory> parsedLogHistoryList = new ConcurrentBag<LdeApiJsonObjects.LogHistory>();
            await Task.WhenAll(ParseLogsFromUser(parsedLogHistoryList),
                ParseLogsFromSystemOrAdmin(parsedLogHistoryList));

            // Filtering uses the filter object after all files from both directories have been
            // parsed. Mapping to the client model follows, and a null filter result gives a null
            // list.
            var filteredLogHistoryList = LogHistoryUtils.FilterLogHistory(parsedLogHistoryList.ToList(), logHistoryFilters);
            LoggerFactory.Debug<LogHistoryService>($"Filtered {filteredLogHistoryList?.Count ?? 0} logs.");
            var logHistoryList = filteredLogHistoryList?.Select(log => LogHistoryMapper.ConvertLdeApiLogHistoryToClientLogHistory(log)).ToList();
            LoggerFactory.Info<LogHistoryService>($"Converted {logHistoryList?.Count ?? 0} logs.");
            LoggerFactory.Info<LogHistoryService>("End");
            return logHistoryList;
        }

        /// <summary>
        /// Returns DateTime.MinValue both for names that do not match the pattern and for names
        /// that match but do not parse, such as month 13.
        /// </summary>
        private DateTime GetDateTimeFromFileName(string fileName)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            LoggerFactory.Info<LogHistoryService>($"fileName: [{Path.GetFileName(fileName)}]");
            var match = _fileNameRegex.Match(_fileSystem.Path.GetFileName(fileName));
            if (!match.Success)
            {
                LoggerFactory.Info<LogHistoryService>("The log file name does not follow the expected format!");
                LoggerFactory.Info<LogHistoryService>("End");
                return DateTime.MinValue;
            }

            LoggerFactory.Info<LogHistoryService>("End");
            // The regex only checks digit counts, so an out-of-range value such as month 13 does
            // not parse and is treated as a name that does not match.
            return DateTime.TryParseExact(match.Groups["datetime"].Value, _dateTimeFromFileNamePattern, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var fileDate) ? fileDate : DateTime.MinValue;
        }

        private string[] GetExistingLogFileNames(string basePath)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            LoggerFactory.Info<LogHistoryService>($"basePath: [{basePath}]");
            // A missing directory counts as having no logs instead of causing an error.
            if (!_fileSystem.Directory.Exists(basePath))
            {
                LoggerFactory.Info<LogHistoryService>("The given path does not exist!");
                LoggerFactory.Info<LogHistoryService>("End");
                return Array.Empty<string>();
            }

            LoggerFactory.Info<LogHistoryService>("End");
            // Lists only files that sit directly in basePath, without subdirectories.
            return _fileSystem.Directory.GetFiles(basePath, "*.json");
        }

        private IEnumerable<string> GetRecentLogFileNames(string basePath)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            var logFileNameList = GetExistingLogFileNames(basePath);
            LoggerFactory.Info<LogHistoryService>($"{logFileNameList.Length} files found!");
            if (logFileNameList.Length == 0)
            {
                LoggerFactory.Info<LogHistoryService>("End");
                return Enumerable.Empty<string>();
            }

            // Files are sorted newest first by their name timestamp before the cut to
            // _maxNumberOfLogsToSearch. Names that do not match get DateTime.MinValue, so they
            // sort last, and the read step rejects them later. The query runs lazily, each time
            // the result is enumerated.
            var recentFiles = logFileNameList
                .Select(fileName => (fileName, fileDate: GetDateTimeFromFileName(fileName)))
                .Where(fileInfo => fileInfo.fileDate >= DateTime.MinValue)
                .OrderByDescending(fileInfo => fileInfo.fileDate)
                .Take(_maxNumberOfLogsToSearch)
                .Select(fileInfo => fileInfo.fileName);

            LoggerFactory.Info<LogHistoryService>("End");
            return recentFiles;
        }

        private Task ParseLogsFromDir(string logsPath, ConcurrentBag<LdeApiJsonObjects.LogHistory> logsFound)
        {
            // Runs the directory scan on a thread-pool task so that the two directories can be
            // processed at the same time under Task.WhenAll.
            return Task.Run(() =>
            {
                LoggerFactory.Info<LogHistoryService>("Start");
                LoggerFactory.Info<LogHistoryService>($"logsPath: [{logsPath}]");
                var fileNames = GetRecentLogFileNames(logsPath);

                LoggerFactory.Debug<LogHistoryService>($"Found {fileNames.Count()} log files.");
                Parallel.ForEach(fileNames, logFileName =>
                {
                    LoggerFactory.Debug<LogHistoryService>($"Reading [{Path.GetFileName(logFileName)}]...");
                    var fileContents = ReadLogFileContentsIfSafe(logFileName);
                    // An empty string stands for every rejection from the read step, so a log file
                    // that is truly empty is skipped too.
                    if (string.IsNullOrEmpty(fileContents))
                    {
                        LoggerFactory.Info<LogHistoryService>("File empty or not safe to read. Skipping!");
                        return;
                    }

                    LoggerFactory.Debug<LogHistoryService>($"Parsing [{Path.GetFileName(logFileName)}]...");
                    // Files that fail to parse are left out without stopping the other files.
                    if (TryParseLogHistory(fileContents, out LdeApiJsonObjects.LogHistory logHistory))
                    {
                        LoggerFactory.Info<LogHistoryService>($"[{Path.GetFileName(logFileName)}] successfully parsed!");
                        logsFound.Add(logHistory);
                    }
                });
                LoggerFactory.Info<LogHistoryService>("End");
            });
        }

        private Task ParseLogsFromSystemOrAdmin(ConcurrentBag<LdeApiJsonObjects.LogHistory> logsFound)
        {
            return ParseLogsFromDir(_systemOrAdminLogPath, logsFound);
        }

        private Task ParseLogsFromUser(ConcurrentBag<LdeApiJsonObjects.LogHistory> logsFound)
        {
            return ParseLogsFromDir(_userLogPath, logsFound);
        }

        private string ReadLogFileContentsIfSafe(string logFileName)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            LoggerFactory.Info<LogHistoryService>($"logFileName: [{logFileName}]");
            // Checks the name again on its own, so only files named in the expected pattern are
            // opened.
            if (!_fileNameRegex.IsMatch(_fileSystem.Path.GetFileName(logFileName)))
            {
                LoggerFactory.Info<LogHistoryService>("The given file name does not follow the expected pattern!");
                LoggerFactory.Info<LogHistoryService>("End");
                return string.Empty;
            }

            IFileInfo fileInfo = _fileSystem.FileInfo.New(logFileName);

            const string SYMLINK_ERROR = "The given file is a symlink!";
            // Files marked as reparse points, such as symbolic links, are not followed.
            if (fileInfo.Attributes.HasFlag(FileAttributes.ReparsePoint))
            {
                LoggerFactory.Info<LogHistoryService>(SYMLINK_ERROR);
                LoggerFactory.Info<LogHistoryService>("End");
                return string.Empty;
            }

            var sizeInBytes = fileInfo.Length;
            string SIZE_EXCEEDS_MAX = $"The given file has {sizeInBytes} bytes and exceeeds the max size of {MaxLogSize} bytes!";
            if (sizeInBytes > MaxLogSize)
            {
                LoggerFactory.Info<LogHistoryService>(SIZE_EXCEEDS_MAX);
                LoggerFactory.Info<LogHistoryService>("End");
                return string.Empty;
            }

            LoggerFactory.Info<LogHistoryService>("End");
            // The file is read all at once, which is why size is checked before this.
            return _fileSystem.File.ReadAllText(logFileName);
        }

        /// <summary>
        /// Catches any exception thrown while parsing, sets logHistory to null and returns false,
        /// so one malformed file never fails the whole scan.
        /// </summary>
        private bool TryParseLogHistory(string fileContents, out LdeApiJsonObjects.LogHistory logHistory)
        {
            LoggerFactory.Info<LogHistoryService>("Start");
            try
            {
                logHistory = LogHistoryUtils.ParseLogHistory(fileContents);
                LoggerFactory.Info<LogHistoryService>("Success on parsing LogHistory!");
                LoggerFactory.Info<LogHistoryService>("End");
                return true;
            }
            catch (Exception e)
            {
                logHistory = null;
                LoggerFactory.Error<LogHistoryService>("Exception while parsing LogHistory", e);
                LoggerFactory.Info<LogHistoryService>("End");
                return false;
            }
        }
    }
}
