using System;
using System.Collections.Generic;
using System.IO;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Rendavan.Beans;
using Rendavan.Environment;

namespace Client.rendavan_engine
{
    /// <summary>
    /// Manager class for device update caching and merging
    /// Singleton pattern to ensure consistent cache access
    /// Maintains a locally cached, merged list of device updates from all catalogs
    /// </summary>
    internal class DeviceUpdateCacheManager
    {
        /// <summary>
        /// Assumes GetAppDataFolder returns a path ending in a separator, because the file name is
        /// added by plain string concatenation.
        /// </summary>
        private static readonly string localCachePath = EnvironmentManager.GetAppDataFolder() + @"session\aggregated_device_updates.json";

        private static readonly Lazy<DeviceUpdateCacheManager> _instance = new Lazy<DeviceUpdateCacheManager>(() => new DeviceUpdateCacheManager());

        /// <summary>
        /// Each catalog updates from refresh action will update an entry to the list
        /// Key is the catalog name in type string
        /// Value is the list of Update objects associated with that catalog
        /// </summary>
        Dictionary<string, List<Update>> cachedUpdates = new Dictionary<string, List<Update>>();

        // Private constructor to enforce singleton pattern
        private DeviceUpdateCacheManager()
        {
            // The cache is filled from disk when the instance is first accessed, so Instance
            // always returns it already loaded.
            Load();
        }

        public static DeviceUpdateCacheManager Instance => _instance.Value;

        /// <summary>
        /// Load the merged device update list from local cache file
        /// </summary>
        public void Load()
        {
            try
            {
                if (File.Exists(localCachePath))
                {
                    string jsonStr = File.ReadAllText(localCachePath);
                    // A file containing the JSON literal null deserializes to null, so this falls
                    // back to an empty dictionary instead of keeping null.
                    cachedUpdates = JsonConvert.DeserializeObject<Dictionary<string, List<Update>>>(jsonStr) ?? new Dictionary<string, List<Update>>();
                }
                else
                {
                    cachedUpdates = new Dictionary<string, List<Update>>();
                }
            }
            catch (Exception e)
            {
                // A corrupt or unreadable cache is dropped and replaced with an empty one; the
                // next Save then overwrites the file.
                LogUtil.Logger.Warn("Failed to load device update cache: " + e.Message);
                cachedUpdates = new Dictionary<string, List<Update>>();
            }
        }

        /// <summary>
        /// Save the merged device update list to local cache file
        /// </summary>
        public void Save()
        {
            try
            {
                string jsonStr = JsonConvert.SerializeObject(cachedUpdates, Formatting.Indented);
                // Writes the whole dictionary every time. A failure is only logged, so the
                // in-memory data can end up ahead of the file.
                File.WriteAllText(localCachePath, jsonStr);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Warn("Failed to save device update cache: " + e.Message);
            }
        }

        /// <summary>
        /// Merge new device updates with existing cache
        /// This method updates or adds updates from a specific catalog
        /// - If catalog exists, updates its entries
        /// - If catalog doesn't exist, adds it as new entry.
        /// </summary>
        /// <param name="catalogName">Name of the catalog being updated</param>
        /// <param name="updates">List of updates from the catalog</param>
        public void UpdatebyCatalog(string catalogName, List<Update> updates)
        {
            if (cachedUpdates.ContainsKey(catalogName))
            {
                // Update existing catalog entry
                cachedUpdates[catalogName] = updates;
            }
            else
            {
                // Add new catalog entry
                cachedUpdates.Add(catalogName, updates);
            }
            // Saves to disk after every change, so each refresh of a catalog persists right away.
            Save();
        }


        /// <summary>
        /// Get all updates for a specific catalog
        /// </summary>
        /// <param name="catalogName">Name of the catalog</param>
        /// <returns>List of updates for the catalog, or empty list if not found</returns>
        public List<Update> GetUpdatesByCatalog(string catalogName)
        {
            if (cachedUpdates.TryGetValue(catalogName, out List<Update> updates))
            {
                // Returns the cached list itself, so changes made by the caller alter the cache
                // but are not saved until the next Save.
                return updates;
            }
            return new List<Update>();
        }

        /// <summary>
        /// Read through the cached updates and return a list of all update local paths.
        /// Used for cleaning up those downloaded/extracted content on file system during defer.
        /// </summary>
        public List<string> GetAllUpdateLocalPaths()
        {
            List<string> tempLocalPaths = new List<string>(); 
            foreach(var kvp in cachedUpdates)
            {
                // Null lists can be stored through UpdatebyCatalog or come from the JSON, so they
                // are skipped here.
                if (kvp.Value != null)
                {
                    foreach(Update update in kvp.Value)
                    {
                        if(!string.IsNullOrEmpty(update.LocalPath))
                        {
                            try
                            {
                                // Trailing backslashes are removed so that "C:\x\" and "C:\x" give
                                // the same string; duplicates across catalogs are kept.
                                tempLocalPaths.Add(update.LocalPath.TrimEnd('\\'));
                            }
                            catch (Exception e)
                            {
                                LogUtil.Logger.Warn("exception when get update local paths: " + e.Message);
                            }
                        }
                    }
                }
            }
            return tempLocalPaths;
        }
    }
}
