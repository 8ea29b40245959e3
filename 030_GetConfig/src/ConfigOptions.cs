using System;
using System.IO;
using System.Reflection;

using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;


namespace GetConfig
{
    /// <summary>
    /// Online config options
    /// </summary>
    public class ConfigOptions
    {
        /// <summary>
        /// Config option for vantage
        /// </summary>
        public string Geo { get; set; } = string.Empty;

        /// <summary>
        /// Config option for vantage
        /// </summary>
        public string Locale { get; set; } = string.Empty;

        /// <summary>
        /// Config option for vantage
        /// </summary>
        public string DeviceId { get; set; } = string.Empty;

        /// <summary>
        /// Config option for vantage
        /// </summary>
        public string Version { get; set; } = string.Empty;

        /// <summary>
        /// Config option for vantage
        /// </summary>
        public string Category { get; set; } = string.Empty;

        /// <summary>
        /// Use this when the config won't get updates frequently.
        /// </summary>
        public uint ExpiredMinutes { get; set; }

        /// <summary>
        /// Setting keys are built as this prefix, then the app name, then a rate suffix, so each
        /// app keeps its own sample rate.
        /// </summary>
        private const string AddSettingPrefix = "OnlineConfig_";
        /// <summary>
        /// The UUID key has no app name, so every app using these options reads and shares one
        /// UUID.
        /// </summary>
        private const string UuidAddSetting = "OnlineConfig_Uuid";
        private const string RateNumeratorString = "_RateNumerator";
        private const string RateDenominatorString = "_RateDenominator";

        /// <summary>
        /// Shared out-parameter for TryParse; only read after a successful parse.
        /// </summary>
        private uint _result = 0;
        private uint _rateNumerator = 0;
        private uint _rateDenominator = 0;

        /// <summary>
        /// Numerator of the sample rate. A value saved in AddinSetting takes precedence.
        /// </summary>
        public uint RateNumerator
        {
            // The stored value is re-read on every get, so a saved setting overrides anything
            // assigned through the setter.
            get
            {
                try
                {
                    // This uses Name, so the key falls back to the folder name when no name is
                    // set.
                    string read = AddinSetting.CurrentUser.Read(AddSettingPrefix + Name + RateNumeratorString);
                    if (!string.IsNullOrEmpty(read))
                    {
                        // A stored value that fails to parse keeps the last good value instead of
                        // resetting it to zero.
                        _rateNumerator = uint.TryParse(read, out _result) ? _result : _rateNumerator;
                    }
                }
                catch(Exception ex)
                {
                    // A failed read is only logged, and the in-memory value is returned.
                    LogUtil.Logger.Warn(ex.Message);
                }
                return _rateNumerator;
            }
            set
            {
                _rateNumerator = value;
            }
        }

        /// <summary>
        /// Denominator of the sample rate. A value saved in AddinSetting takes precedence.
        /// </summary>
        public uint RateDenominator
        {
            get
            {
                try
                {
                    string read = AddinSetting.CurrentUser.Read(AddSettingPrefix + Name + RateDenominatorString);
                    if (!string.IsNullOrEmpty(read))
                    {
                        // Same rule as the numerator: an unparsable stored value leaves the
                        // previous denominator in place.
                        _rateDenominator = uint.TryParse(read, out _result) ? _result : _rateDenominator;
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Warn(ex.Message);
                }
                return _rateDenominator;
            }
            set
            {
                _rateDenominator = value;
            }
        }

        /// <summary>
        /// We create a new UUID if there is not one in AddinSetting,
        /// its hash code is matched against the sample rate,
        /// finally we save the UUID in AddinSetting.
        /// </summary>
        private string _uuid = string.Empty;

        /// <summary>
        /// Get saved uuid, or generate and save a new one
        /// </summary>
        public string Uuid
        {
            get
            {
                // An empty cached value makes the next get try the store again before generating a
                // new one.
                if (string.IsNullOrEmpty(_uuid))
                {
                    _uuid = GetUuid();

                    if (string.IsNullOrEmpty(_uuid))
                    {
                        // The "N" format gives 32 hex digits without dashes, which Guid.Parse in
                        // OnlineConfiger still accepts.
                        _uuid = Guid.NewGuid().ToString("N");
                        // The new UUID is saved at once so later runs get the same sample
                        // decision.
                        SaveUuid(_uuid);
                    }
                }
                return _uuid;
            }
            set
            {
                _uuid = value;
                SaveUuid(_uuid);
            }
        }

        private string _appName = string.Empty;
        /// <summary>
        /// Save some values with app name prefix in register. If not set, use parent folder name instead.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_appName))
                {
                    // Falls back to the folder that holds the executing assembly; Parent is null
                    // at a drive root, and then this stays empty.
                    _appName = new DirectoryInfo(Assembly.GetExecutingAssembly().Location).Parent?.Name;
                }
                return _appName;
            }
            set
            {
                _appName = value;
            }
        }

        private void SaveUuid(string uuid)
        {
            AddinSetting.CurrentUser.Write(UuidAddSetting, uuid);
        }

        private string GetUuid()
        {
            try
            {
                // A read failure counts as having no UUID, so the caller generates and saves a new
                // one.
                return AddinSetting.CurrentUser.Read(UuidAddSetting);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn(ex.Message);
                return string.Empty;
            }
        }
    }
}
