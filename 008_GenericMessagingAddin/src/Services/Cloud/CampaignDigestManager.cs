using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Repositories.Config;
using GenericMessagingAddin.Services.Repositories.Messages;
using GenericMessagingAddin.Utilities;

namespace GenericMessagingAddin.Services.Cloud
{
    /// <summary>
    /// Campaign digests: signed CMS digests kept in the "Campaign" folder beside the message digests.
    /// Their messages count only when the token checks against the configured public key.
    /// </summary>
    public class CampaignDigestManager : ICampaignDigestManager
    {
        public static string GetPathToCampaignDigestFiles()
        {
            return Path.Combine(LocalMessageRespository.GetPathToMessageFiles(), "Campaign");
        }

        public async Task<IEnumerable<Message>> GetAllMessagesAsync()
        {
            var messages = new List<Message>();
            try
            {
                var folder = new DirectoryInfo(GetPathToCampaignDigestFiles());
                if (!folder.Exists)
                {
                    return messages;
                }

                var config = await ConfigAgent.GetInstance().GetConfigurationAsync();
                string publicKey = config?.CloudConfiguration?.MessagePublicKey;
                foreach (var file in folder.GetFiles("*.json"))
                {
                    try
                    {
                        var digest = Serialization<CmsMessageDigest>.FromJson(File.ReadAllText(file.FullName));
                        var token = digest?.Payload?.Metadata?.Token;
                        if (token == null || !JwtHelper.IsJsonSigned(token, digest.Payload.Issuer, digest.Payload.Audience, publicKey))
                        {
                            LogUtil.Logger.Warn($"CampaignDigestManager: {file.Name} is not signed");
                            continue;
                        }
                        var payload = Serialization<CmsDigestPayload>.FromJson(JwtHelper.Decode(token));
                        if (payload?.Messages != null)
                        {
                            messages.AddRange(payload.Messages.Where(m => m != null));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogUtil.Logger.Error($"CampaignDigestManager: {file.Name} not read. {ex.Message}");
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"CampaignDigestManager: {ex.Message}");
            }
            return messages;
        }

        public async Task<Message> GetMessageAsync(Guid messageId)
        {
            var messages = await GetAllMessagesAsync();
            return messages.FirstOrDefault(m => m.Id != Guid.Empty && m.Id == messageId);
        }
    }
}
