/*
 * Loads an XML settings file from the application base directory and resolves it into a
 * key-to-value dictionary for the current device. The constructor either takes an injected file
 * utility or builds a Filter holding this machine's SMBIOS and OS data and passes it to the static
 * FilterProcessor. GetAllConfigsAsync reads the file once through GetCustomData and keeps each
 * setting's first matching If, or else its Default. It caches the result behind a semaphore, and
 * GetValueAsync reads single keys from that cache.
 */
using DraneVo.Config.VantageCustomSetting;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using DraneVo.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DraneVo.Config
{
    public class VantageCustomConfig
    {
        private const string CustomDataName = "Custom.data";
        private readonly IVantageOnlineConfigUtil _util;
        private readonly string _customDataPath = AppDomain.CurrentDomain.BaseDirectory + "\\" + CustomDataName;
        /// <summary>
        /// Returned by reference on every call after the first, so changes a caller makes to the
        /// returned dictionary are seen by all callers.
        /// </summary>
        private Dictionary<string, string> _cacheConfig;
        private readonly SemaphoreSlim _configSemaphore = new SemaphoreSlim(1);

        public VantageCustomConfig(IVantageOnlineConfigUtil customUtil = default(IVantageOnlineConfigUtil))
        {
            // Only this branch sets FilterProcessor's device profile. With an injected util,
            // filters run against whatever profile was set earlier, and with no profile at all
            // they throw.
            if (customUtil == null)
            {
                _util = new VantageOnlineConfigUtil();
                // IsArm holds bool.ToString() text, "True" or "False". The comparisons ignore
                // case, so isArm="true" in the file matches.
                var device = new DraneVo.Config.VantageCustomSetting.Filter
                {
                    Manufacturer = Device.Smbios.Manufacturer,
                    BiosVersion = Device.Smbios.BiosVersion,
                    BiosDate = Device.Smbios.BiosDate,
                    EcVersion = Device.Smbios.EcVersion,
                    Family = Device.Smbios.Family,
                    Sku = Device.Smbios.Sku,
                    EnclosureType = Device.Smbios.EvritraEnclosureType.ToString(),
                    Mtm = Device.Smbios.Mtm,
                    Mt = Device.Smbios.Mt,
                    Brand = Device.Smbios.Brand.ToString(),
                    SubBrand = Device.Smbios.SubBrand,
                    SerialNumber = Device.Smbios.EvritraSerialNumber,

                    Name = Device.Os.OsName,
                    Version = Device.Os.OsFullVersion,
                    Bitness = Device.Os.OsBitness,
                    Geo = Device.Os.CurrentGeo,
                    Locale = Device.Os.CurrentLocale,
                    IsSMode = Device.Os.IsSMode.ToString(),

                    IsArm = (ArchitectureDetector.CpuArchitecture == (int)Windows.System.ProcessorArchitecture.Arm).ToString()
                };

                // The profile is static, so the most recently constructed default instance decides
                // it for every filter in the process.
                FilterProcessor.Setup(device);
            }
            else
            {
                _util = customUtil;
            }
        }

        /// <summary>
        /// Returns null when the util yields null or whitespace, or when parsing throws; the
        /// exception is logged, not rethrown.
        /// </summary>
        public VantageSettings GetCustomData()
        {
            try
            {
                var dataString = _util.ReadFile(_customDataPath);
                VantageSettings result = null;
                if (!string.IsNullOrWhiteSpace(dataString))
                {
                    result = Serialization<VantageSettings>.FromXml(dataString);
                }

                return result;
            }
            catch (Exception e)
            {
                Logger.Error("GetCustomData:" + e.Message);
            }

            return null;
        }


        public async Task<Dictionary<string, string>> GetAllConfigsAsync()
        {
            try
            {
                await _configSemaphore.WaitAsync();
                if (_cacheConfig != null)
                {
                    return _cacheConfig;
                }

                // The cache is assigned before parsing and never rebuilt. A filter that throws
                // leaves only its own setting at the Default; later settings are still read.
                _cacheConfig = new Dictionary<string, string>();
                var setting = GetCustomData();
                if (setting?.Settings != null)
                {
                    // Settings missing a key or a Default are skipped even if they have If
                    // elements. A later setting with the same key overwrites an earlier one.
                    foreach (var s in setting.Settings.Where(s => ((s.Key != null) && (s.DefaultValue != null))))
                    {
                        _cacheConfig[s.Key] = s.DefaultValue.Trim();
                        // The first matching If wins, in file order, and later matches are
                        // ignored. With no match, or when a filter throws, the trimmed Default stays.
                        try
                        {
                            // Process also returns null for a matching If whose Value is null, so
                            // such a filter never wins. A Value of only spaces trims to "" and
                            // does win.
                            var matchedFilter = s.Filters?.FirstOrDefault(filter => filter.Process() != null);
                            if (matchedFilter != null)
                            {
                                _cacheConfig[s.Key] = matchedFilter.Value.Trim();
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error("GetAllConfigs filter failed for " + s.Key + ":" + e.Message);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("GetAllConfigs failed:" + e.Message);
            }
            finally
            {
                _configSemaphore.Release();
            }

            Logger.Trace($"Vantage config has {_cacheConfig?.Count ?? 0} found");
            // Callers never receive null, even if the build failed before the cache was assigned.
            return _cacheConfig ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// A missing key yields null; a null key makes TryGetValue throw ArgumentNullException.
        /// </summary>
        public async Task<string> GetValueAsync(string key)
        {
            var allConfigs = await GetAllConfigsAsync();
            allConfigs.TryGetValue(key, out var value);
            return value;
        }

        /// <summary>
        /// Blank text and text that Convert.ToDateTime cannot parse under the current culture both
        /// give DateTime.MinValue; only the parse failure is logged.
        /// </summary>
        private DateTime ConvertDateTime(string dateTimeString)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(dateTimeString))
                {
                    return Convert.ToDateTime(dateTimeString);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Date time string format error, string:" + dateTimeString + ",ex:" + e.Message);
            }

            return DateTime.MinValue;
        }

        /// <summary>
        /// Each operation catches and logs its own exceptions. ReadFile therefore yields null for a
        /// missing or locked file, and writes or deletes that fail leave only a log entry.
        /// </summary>
        private class VantageOnlineConfigUtil : IVantageOnlineConfigUtil
        {

            public string ReadFile(string path)
            {
                try
                {
                    return File.ReadAllText(path);
                }
                catch (Exception e)
                {
                    Logger.Warn("ReadFile " + path + ", " + e.Message);
                }

                return null;
            }

            public void WriteFile(string path, string text)
            {
                try
                {
                    File.WriteAllText(path, text);
                }
                catch (Exception e)
                {
                    Logger.Error(e.Message);
                }
            }

            public void DeleteFile(string path)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    Logger.Error("Try delete " + path + ": " + e.Message);
                }
            }
        }
    }
}
