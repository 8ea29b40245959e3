/*
 * Reads and stores message data on local disk for the add-in. GetAllMessagesAsync takes the digest
 * names from the cloud configuration and turns each one into a hashed .json file name built from
 * the name, the system locale and the country code. It then reads those files from the Digest
 * folder, and a file's messages are returned only after its token passes a signature check with
 * the configured public key. The add methods copy incoming files into the Msgs or Digest folders
 * under local application data, and the static path helpers give every caller the same folder
 * layout. The repository is a lazily created singleton whose constructor takes its config and
 * machine-information agents from the IoC container.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.Utilities;
using Evritra.VantageService.Utilities;
using static System.Environment;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    /// <summary>
    /// Value record of why a message was closed: the reason kind, the message it applies to, when
    /// it happened and a free-form argument. The constructor takes the argument before the
    /// occurrence time, which differs from the property order.
    /// </summary>
    public struct CloseReasonItem
    {
        public MessageCloseReasonType ReasonType { get; }
        public Guid MessageId { get; }
        public DateTime Occurrence { get; }
        public string Argument { get; }

        public CloseReasonItem(MessageCloseReasonType reasonType, Guid messageId, string argument, DateTime occurrence)
        {
            ReasonType = reasonType;
            MessageId = messageId;
            Occurrence = occurrence;
            Argument = argument;
        }
    }

    /// <summary>
    /// Mutable record of per-message information; priority and both dates are held as strings, so
    /// no parsing or validation happens here.
    /// </summary>
    public struct MessageInformationItem
    {
        public Guid MessageId { get; set; }
        public string Association { get; set; } 
        public string FriendlyName { get; set; }
        public string PreferenceType { get; set; } 
        public string Priority { get; set; } 
        public string DisplayStartDate { get; set; }
        public string DateLastUpdated { get; set; }

        /// <summary>
        /// The parameters put priority before preferenceType, the reverse of the property order
        /// above, so positional callers must follow this signature.
        /// </summary>
        public MessageInformationItem(Guid messageId, string association, string friendlyName, 
            string priority, string preferenceType,
            string displayStartDate,string dateLastUpdated)
        {
            MessageId = messageId;
            Association = association;
            FriendlyName = friendlyName;
            Priority = priority;
            PreferenceType = preferenceType;
            DisplayStartDate = displayStartDate;
            DateLastUpdated = dateLastUpdated;
        }

    }

    /// <summary>
    /// Immutable key/value setting scoped to an application ID.
    /// </summary>
    public struct SettingsItem
    {
        public string AppID { get; }
        public string Key { get; }
        public string Value { get; }

        public SettingsItem(string appId, string key, string value)
        {
            AppID = appId;
            Key = key;
            Value = value;
        }
    }

    /// <summary>
    /// The constructor is private, so the only way to get an instance is through GetInstance.
    /// </summary>
    public class LocalMessageRespository : IMessageRespository
    {
        /// <summary>
        /// Lazy&lt;T&gt; in its default mode creates the instance once, even under concurrent first
        /// calls, and only when GetInstance is first called, so the IoC registrations for both
        /// agents must exist by then.
        /// </summary>
        private static readonly Lazy<LocalMessageRespository> Instance = new Lazy<LocalMessageRespository>(() =>
        {
            return new LocalMessageRespository();
        });

        private readonly IConfigAgent _configAgent;
        private readonly IMachineInformationAgent _machineInformationAgent;

        private LocalMessageRespository()
        {
            // Both agents are resolved once here and kept for the singleton's whole lifetime.
            var instanceContainer = Shared.Utilities.Patterns.Ioc.InstanceContainer.GetInstance();
            _configAgent = instanceContainer.Resolve<IConfigAgent>();
            _machineInformationAgent = instanceContainer.Resolve<IMachineInformationAgent>();
        }

        public static LocalMessageRespository GetInstance()
        {
            return Instance.Value;
        }

        /// <summary>
        /// Reads one file as a single JSON Message, outside the digest and signature path; the
        /// result holds one message, or none if reading or parsing fails.
        /// </summary>
        public static IEnumerable<Message> GetLooseMessage(FileInfo file)
        {
            return GetMessageListFromFile(file);
        }
        /// <summary>
        /// The Digest folder sits below the messages root; GetMessagesCollection looks for the
        /// hashed .json digest names here.
        /// </summary>
        public static string GetPathToDigestFiles()
        {
            return Path.Combine(GetPathToMessageFiles(), "Digest");
        }
        /// <summary>
        /// The messages root is LocalApplicationData joined with a fixed sub-path, the add-in name
        /// and Msgs.
        /// </summary>
        public static string GetPathToMessageFiles()
        {
            return Path.Combine(GetFolderPath(SpecialFolder.LocalApplicationData), @"Evritra\Vantage\AddinData\", "GenericMessagingAddin", "Msgs");
        }

        /// <summary>
        /// The temp digest location is the temp root itself, while the temp config file path is a
        /// 'digest' entry inside that same root.
        /// </summary>
        public static string GetPathToTempDigestFiles()
        {
            return GetPathToTemp();
        }
        public static string GetPathToTempConfigFile()
        {
            return Path.Combine(GetPathToTemp(), "digest");
        }

        /// <summary>
        /// Builds the expected digest file names and hands them to GetMessageCollection. Any
        /// exception is logged and yields an empty list rather than propagating, including the one
        /// foreach raises when the configuration or its CmsDigests list is null.
        /// </summary>
        public async Task<IEnumerable<Message>> GetAllMessagesAsync()
        {
            try
            {   
                List<string> digestNameList = new List<string>();

                AddinConfiguration addinConfig = await _configAgent.GetConfigurationAsync();

                var systemInfo = _machineInformationAgent.GetSystemInformation();

                foreach (var d in addinConfig?.CloudConfiguration?.CmsDigests)
                {
                    // Digests with a null or blank name are skipped and produce no file name.
                    if (!String.IsNullOrWhiteSpace(d?.Name))
                    {
                        LogUtil.Logger.Info("Digest Name added to Digest List" + d.Name);
                        // The file name is the SHA-256 hash of the digest name plus a query-style
                        // suffix with locale, country code and getall=true, followed by .json. For
                        // the same digest, a change of locale or country therefore points to a
                        // different file.
                        string hashedName = EvritraAppsApi.Utilities.SHA256Wrapper.GetSha256Hash(d.Name + "?lang=" + systemInfo.Locale + 
                            "&geo=" + systemInfo.CountryCode + "&getall=true");
                        digestNameList.Add(hashedName + ".json");
                    }
                }
                
                return GetMessageCollection(digestNameList, addinConfig);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LocalMessageRepository: exception trying to get the list of acceptable digest names. ErrMsg:{ex.Message}");
            }
            return new List<Message>();
        }

        /// <summary>
        /// Scans the full message list. Because empty IDs are excluded from matching, asking for
        /// Guid.Empty returns null, as does any ID that isn't found.
        /// </summary>
        public async Task<Message> GetMessageAsync(Guid messageId)
        {
            var messages = await GetAllMessagesAsync();
            return messages?.FirstOrDefault((msg) =>
            {
                return (msg.Id != Guid.Empty && (msg.Id == messageId));
            });
        }

        /// <summary>
        /// Copies the file into the Msgs folder, creating the folder first if needed, and
        /// overwrites any file of the same name. With newFileName 'abc' the copy is named abc.xml;
        /// with no new name it keeps the source name and extension. A null or missing source, or a
        /// failing copy, is logged and returns false instead of throwing.
        /// </summary>
        public bool AddMessageFileAsync(FileInfo file, string newFileName = "")
        {
            try
            {
                if (file == null || !file.Exists)
                {
                    throw new ArgumentNullException("file is null or invalid");
                }

                DirectoryInfo messageFilesDirectory = new DirectoryInfo(GetPathToMessageFiles());
                if (!messageFilesDirectory.Exists)
                {
                    messageFilesDirectory.Create();
                }

                string fileName = string.Empty;
                // rename file if new name passed in is not empty
                if (!string.IsNullOrEmpty(newFileName))
                {
                    fileName = newFileName + ".xml";
                }
                else
                {
                    // else, use the file name of the file passed in
                    fileName = file.Name;
                }

                file.CopyTo(Path.Combine(messageFilesDirectory.FullName, fileName), true);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LocalMessageRepository: AddMessageFileAsync exception thrown trying to add {file?.Name} to the local repository. ErrMsg:{ex.Message}");
            }
            return false;
        }

        public bool RemoveMessageAsync(Guid messageId)
        {
            return false;
        }

        /// <summary>
        /// Uses the same copy pattern as AddMessageFileAsync, but copies into the Digest folder and
        /// always keeps the source file name.
        /// </summary>
        public bool AddDigestFileAsync(FileInfo file)
        {
            try
            {
                if (file == null || !file.Exists)
                {
                    throw new ArgumentNullException("file is null or invalid");
                }

                DirectoryInfo digestFilesDirectory = new DirectoryInfo(GetPathToDigestFiles());
                if (!digestFilesDirectory.Exists)
                {
                    digestFilesDirectory.Create();
                }
                file.CopyTo(Path.Combine(digestFilesDirectory.FullName, file.Name), true);
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LocalMessageRepository: AddDigestFileAsync exception thrown trying to add {file?.Name} to the local repository. ErrMsg:{ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Deletes the file named from the GUID plus .xml in the Msgs folder, not the Digest
        /// folder; a missing file or a failed delete is logged and returns false.
        /// </summary>
        public bool RemoveDigestAsync(Guid digestId)
        {
            string filePath = GetPathToMessageFiles();
            FileInfo file = new FileInfo(Path.Combine(filePath, digestId + ".xml"));
            try
            {
                if (file == null || !file.Exists)
                {
                    throw new ArgumentNullException("file is null or invalid");
                }

                file.Delete();
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LocalMessageRepository: AddDigestFileAsync exception thrown trying to remove {file?.Name} from the local repository. ErrMsg:{ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// When the file can't be read or parsed, this logs and returns null, so callers check for
        /// null instead of catching.
        /// </summary>
        private static Message GetMessage(FileInfo file)
        {
            try
            {
                return SerializeUtil.Serialization<Message>.FromJson(File.ReadAllText(file.FullName));
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LocalMessageRepo : Exception while retrieving messages from a file. ErrMsg:{ex.Message}");
                return null;
            }
        }
        private static IEnumerable<Message> GetMessageListFromFile(FileInfo file)
        {
            List<Message> messageCollection = new List<Message>();
            var message = GetMessage(file);
            if (message != null)
            {
                messageCollection.Add(message);
            }
            else
            {
                LogUtil.Logger.Error("LocalMessageRepo : Unable to get message object from message digest file as well.");
            }
            return messageCollection;
        }

        private static string GetPathToTemp()
        {
            // The user's temp folder (%temp%), so the path depends on the current user's environment.
            return Path.Combine(Path.GetTempPath(), "MessagingAddin", "temp");
        }

        /// <summary>
        /// Wraps GetMessagesCollection so that any exception is logged and an empty list comes
        /// back; an empty result is logged as no digest files found.
        /// </summary>
        private IEnumerable<Message> GetMessageCollection(List<string> digestNameList, AddinConfiguration config)
        {
            List<Message> messageCollection = new List<Message>();
            try
            {
                var digestList = GetMessagesCollection(digestNameList, config);
                LogUtil.Logger.Info($"DigestList count: {digestList?.Count()}");
                if (digestList == null || !digestList.Any())
                {
                    LogUtil.Logger.Info("LocalMessageRepo: Unable to locate any digest files");
                }
                else
                {
                    messageCollection.AddRange(digestList);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"LocalMessageRepo: error while processing local message files. ErrMsg:{ex.Message}");
            }

            return messageCollection;
        }

        /// <summary>
        /// For each name, reads the file from the Digest folder and checks the payload token's
        /// signature against the issuer, the audience and the configured MessagePublicKey. Only
        /// then is the token decoded into a CmsDigestPayload whose messages are appended. A failed
        /// check skips the file silently. A missing file, bad JSON or a null member throws into the
        /// per-file catch, which logs and moves on, so one bad digest does not drop the messages of
        /// the others.
        /// </summary>
        private IEnumerable<Message> GetMessagesCollection(List<string> digestNameList, AddinConfiguration config)
        {
            List<Message> messageCollection = new List<Message>();
            foreach (string digestName in digestNameList)
            {
                try
                {
                    CmsMessageDigest cmsDigest = SerializeUtil.Serialization<CmsMessageDigest>.FromJson(File.ReadAllText(Path.Combine(GetPathToDigestFiles(), digestName)));
                    if (JwtHelper.IsJsonSigned(cmsDigest.Payload.Metadata.Token, cmsDigest.Payload.Issuer, 
                        cmsDigest.Payload.Audience, config.CloudConfiguration.MessagePublicKey))
                    {
                        CmsDigestPayload cmsDigestPayload = SerializeUtil.Serialization<CmsDigestPayload>.FromJson(JwtHelper.Decode(cmsDigest.Payload.Metadata.Token));
                        // A payload with an empty Messages array adds nothing to the result.
                        if (cmsDigestPayload.Messages.Length !=0)
                        {
                            messageCollection.AddRange(cmsDigestPayload.Messages);
                        }                        
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error($"LocalMessageRepo: Unable to get digest object from {digestName}. ErrMsg: {ex.Message}");
                }
            }
            LogUtil.Logger.Info($"message count: {messageCollection.Count}");
            return messageCollection;
        }
    }

}
