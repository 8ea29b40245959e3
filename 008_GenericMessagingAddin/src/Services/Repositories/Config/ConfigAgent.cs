using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Shared;

namespace GenericMessagingAddin.Services.Repositories.Config
{
    /// <summary>
    /// The add-in configuration (config.xml in the message folder, put there by the messaging
    /// engine from the CMS server), read again whenever the file changes; null while there is none.
    /// </summary>
    public class ConfigAgent : IConfigAgent
    {
        private static readonly Lazy<ConfigAgent> Instance = new Lazy<ConfigAgent>(() => new ConfigAgent());

        private readonly object _lock = new object();
        private AddinConfiguration _config;
        private DateTime _configTime;

        private ConfigAgent()
        {
        }

        public static ConfigAgent GetInstance()
        {
            return Instance.Value;
        }

        public static string GetConfigFilePath()
        {
            return Path.Combine(LocalMessageRespository.GetPathToMessageFiles(), Constants.CONFIGTEMPFILENAME);
        }

        public Task<AddinConfiguration> GetConfigurationAsync()
        {
            lock (_lock)
            {
                var file = new FileInfo(GetConfigFilePath());
                if (!file.Exists)
                {
                    LogUtil.Logger.Warn($"ConfigAgent: {file.FullName} not found");
                    _config = null;
                    return Task.FromResult<AddinConfiguration>(null);
                }

                if (_config == null || file.LastWriteTimeUtc != _configTime)
                {
                    try
                    {
                        using (var stream = file.OpenRead())
                        {
                            _config = (AddinConfiguration)new XmlSerializer(typeof(AddinConfiguration)).Deserialize(stream);
                        }
                        _configTime = file.LastWriteTimeUtc;
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error($"ConfigAgent: {file.FullName} not read. {ex.Message}");
                        _config = null;
                    }
                }
                return Task.FromResult(_config);
            }
        }
    }
}
