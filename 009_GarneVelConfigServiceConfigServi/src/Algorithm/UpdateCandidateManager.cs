using GarneVel.ConfigService.ConfigService.Entity;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.LogUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace GarneVel.ConfigService.ConfigService.Algorithm
{
    /// <summary>
    /// Keeps the roll-out draws of one appId: component name -> candidate id -> draw. All appIds
    /// share one JSON file under the service's configuration root; the draws are read when the
    /// manager is made and written back by CacheCandidates.
    /// </summary>
    public class UpdateCandidateManager
    {
        private static readonly object FileLock = new object();

        public static string CacheFile { get; set; } =
            Path.Combine(VantageConfigUtil.ConfigurationRoot, "ConfigService", "UpdateCandidates.json");

        private readonly string _appId;
        private readonly Dictionary<string, Dictionary<string, UpdateCandidate>> _candidates;

        public UpdateCandidateManager(string appId)
        {
            _appId = appId ?? string.Empty;
            lock (FileLock)
            {
                var all = ReadAll();
                if (!all.TryGetValue(_appId, out _candidates) || _candidates == null)
                {
                    _candidates = new Dictionary<string, Dictionary<string, UpdateCandidate>>();
                }
            }
        }

        public Dictionary<string, UpdateCandidate> GetCandidates(string componentName)
        {
            if (_candidates.TryGetValue(componentName, out var candidates) && candidates != null)
            {
                return new Dictionary<string, UpdateCandidate>(candidates);
            }
            return new Dictionary<string, UpdateCandidate>();
        }

        public void UpdateCandidates(string componentName, Dictionary<string, UpdateCandidate> candidates)
        {
            _candidates[componentName] = candidates;
        }

        /// <summary>
        /// Writes this appId's draws, keeping those of the other appIds in the file.
        /// </summary>
        public void CacheCandidates()
        {
            lock (FileLock)
            {
                try
                {
                    var all = ReadAll();
                    all[_appId] = _candidates;
                    Directory.CreateDirectory(Path.GetDirectoryName(CacheFile));
                    File.WriteAllText(CacheFile, JsonConvert.SerializeObject(all, Formatting.Indented));
                }
                catch (Exception ex)
                {
                    Logger.Warn($"CacheCandidates {_appId} failed: {ex.Message}");
                }
            }
        }

        private static Dictionary<string, Dictionary<string, Dictionary<string, UpdateCandidate>>> ReadAll()
        {
            try
            {
                if (File.Exists(CacheFile))
                {
                    var all = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Dictionary<string, UpdateCandidate>>>>(File.ReadAllText(CacheFile));
                    if (all != null)
                    {
                        return all;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn($"Reading {CacheFile} failed: {ex.Message}");
            }
            return new Dictionary<string, Dictionary<string, Dictionary<string, UpdateCandidate>>>();
        }
    }
}
