/*
 * Loads trial-program messages from the "AITrialProgramMessages" cloud setting once, when the
 * lazily created singleton is first requested, and later tries to queue them for display. The
 * setting holds a JSON array of named entries whose values are base64-encoded UTF-8 JSON; each
 * entry decodes into a Message stored under its name. HandleAiTrailMessages walks those entries
 * and skips any whose hypothesis flag is not true, and the FileAssistant entry when Office is
 * absent. It asks the request responder to queue the rest one by one and stops at the first
 * success. GetMessage and IsAiTrailMessage look up the decoded messages by their Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using GenericMessagingAddin.Model;
using QueueMessageCommand = Evritra.ImController.Contracts.Contracts.SystemManagement.Messaging;
using GenericMessagingAddin.Shared;
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities;
using Newtonsoft.Json;
using Evritra.VantageService.Utilities.SerializeUtil;

namespace GenericMessagingAddin.Utilities
{
    public class AiTrialProgramAgent
    {
        /// <summary>
        /// Private so the only instance comes from the Lazy in Instance, which runs this
        /// constructor at most once.
        /// </summary>
        private AiTrialProgramAgent()
        {
            try
            {
                // Cloud settings may not be loaded yet in this process, so the environment is set
                // up here; if they are still null afterwards, the dictionary simply stays empty.
                if (AddinEnvironment.CloudSettings == null)
                {
                    AddinEnvironment.Setup("GenericMessagingAddin"); // for SYSTEM
                }
                if (AddinEnvironment.CloudSettings != null)
                {
                    // A missing or blank setting leaves the dictionary empty, which
                    // HandleAiTrailMessages treats as nothing to do.
                    var csAiTrial = AddinEnvironment.CloudSettings["AITrialProgramMessages"];
                    if (!string.IsNullOrWhiteSpace(csAiTrial))
                    {
                        var csAiTrialMsgObj= AiTrialProgramMessages.FromJson(csAiTrial);
                        // If the "Msgs" array is absent, Base64Messages is null, so this loop
                        // throws and the outer catch logs it with no messages loaded.
                        foreach (var item in csAiTrialMsgObj.Base64Messages)
                        {
                            // Each entry has its own try, so one bad base64 or JSON value is
                            // logged and skipped without losing the entries around it.
                            try
                            {
                                var message = Serialization<Message>.FromJson(Encoding.UTF8.GetString(Convert.FromBase64String(item.Value)));
                                if (message != null)
                                {
                                    // Add throws on a repeated Name, and the inner catch logs it
                                    // as a decode failure, so the first entry with a given name is
                                    // the one kept.
                                    _aiTrialMsgDict.Add(item.Name, message);
                                }
                            }
                            catch (Exception exc)
                            {
                                LogUtil.Logger.Error(@"decode base64 failed. index: " + item.Name + ",  exception: " + exc.Message);                          
                            }
                        }

                        LogUtil.Logger.Info(string.Format($"Decode AI Trail Program Messages count: {_aiTrialMsgDict.Count}"));                       
                    }
                }
            }
            catch (Exception exc)
            {
                LogUtil.Logger.Error(@"Get AI Trail Program Messages failed for exception: " + exc.Message);            
            }
        }

        /// <summary>
        /// Keys are entry names from the setting and values are the decoded messages; it is filled
        /// only in the constructor and only read afterwards.
        /// </summary>
        private readonly Dictionary<string, Message> _aiTrialMsgDict = new Dictionary<string, Message>();
       
        /// <summary>
        /// Get singleton with lazy initialization
        /// </summary>
        public static AiTrialProgramAgent GetInstance()
        {
            return Instance.Value;
        }

        public Message GetMessage(Guid msgId)
        {
            // Scans the values by message Id, not by key, and returns null when nothing matches.
            return _aiTrialMsgDict.Values.FirstOrDefault(x => x.Id == msgId);
        }

        public bool IsAiTrailMessage(Guid msgId)
        {
            return _aiTrialMsgDict.Values.Any(x => x.Id == msgId);
        }

        /// <summary>
        /// HandleAIMessages
        /// </summary>
        /// <returns></returns>
        public async Task HandleAiTrailMessages()
        {
            try
            {
                // The count is zero when the setting was missing, blank or could not be decoded.
                if (_aiTrialMsgDict.Count <= 0)
                {
                    LogUtil.Logger.Info("No AITrialProgram message");
                    return;
                }

                foreach (var trialMsg in _aiTrialMsgDict)
                {
                    // The hypothesis name is the entry name with a prefix; for example, the entry
                    // "FileAssistant" is looked up as "AITrialProgram_FileAssistant".
                    if (!IsHypothesisEnabled($"AITrialProgram_{trialMsg.Key}"))
                    {
                        LogUtil.Logger.Info($"AITrialProgram {trialMsg.Key} message need not popup, hypothesis is null or false");
                        continue;
                    }

                    // Office Check
                    if (trialMsg.Key.Equals("FileAssistant") && !OfficeCheckHelper.IfOfficeInstalled())
                    {
                        LogUtil.Logger.Info("Office is not installed, no need to show FileAssistant message");
                        continue;
                    }

                    // Only the message Id, as text, and its associated app go into the queue
                    // request, which is sent to the responder as JSON.
                    var queueRequest = new QueueMessageCommand.MessageQueueRequest { Id = trialMsg.Value.Id.ToString(), AssociatedApp = trialMsg.Value.Association };
                    var queueResponse = await RequestResponder.GetInstance().QueueMessageAsync(queueRequest.ToJson(), null, System.Threading.CancellationToken.None);
                    LogUtil.Logger.Info("handle AITrialProgram message id: " + trialMsg.Value.Id.ToString() + ", Title: " + trialMsg.Value.Title + ", result is " + queueResponse?.ToIntentedJson());

                    // A null response or a nonzero ErrorCode moves on to the next entry instead of
                    // ending the run.
                    if (queueResponse == null || queueResponse.ErrorCode != 0)
                    {
                        LogUtil.Logger.Error("Failed to queue AITrialProgram message " + trialMsg.Key + ", continue to process the next AI trial message. Response: " + queueResponse?.ToJson());
                        continue;
                    }

                    var msgRequestResult = QueueMessageCommand.MessageRequestResult.FromJson(queueResponse.Payload);

                    // Only a Success result returns early; any other result tries the next entry,
                    // so each call queues at most one trial message.
                    if (msgRequestResult.Result == QueueMessageCommand.Result.Success)
                    {
                        LogUtil.Logger.Info("Queue AITrialProgram message " + trialMsg.Key + " successfully. Skip other AI trial messages."); return;
                    }                                       
                }
            }
            catch (Exception exc)
            {
                // Any exception, including one from parsing the response payload, abandons all
                // entries not yet tried.
                LogUtil.Logger.Error("Error message: " + exc.Message);
            }
        }

        /// <summary>
        /// Detect AI trial message with hypothesis group
        /// </summary>
        private bool IsHypothesisEnabled(string name)
        {
            // A null group, meaning no value for this hypothesis, is treated as "false".
            var groupName = DeviceFilterHelper.GetHypothesisGroup(name);
            if (groupName == null)
                groupName = "false";

            bool result = false;
            // TryParse accepts only true or false text, ignoring case and surrounding spaces;
            // anything else, such as "1" or "A", leaves result false, so only a group of true
            // enables the message.
            bool.TryParse(groupName, out result);
            return result;
        }

        #region Instance creation
        private static readonly Lazy<AiTrialProgramAgent> Instance =
            new Lazy<AiTrialProgramAgent>(() => new AiTrialProgramAgent());
        #endregion

        #region Classes
        /// <summary>
        /// Shape of the setting JSON: a "Msgs" array of objects that each carry a Name and a base64
        /// Value.
        /// </summary>
        private class AiTrialProgramMessages : Serialization<AiTrialProgramMessages>
        {
            [JsonProperty("Msgs")]
            public Base64Message[] Base64Messages { get; private set; }           
        }

        private class Base64Message : Serialization<Base64Message>
        {
            [JsonProperty("Name")]
            public string Name { get; private set; }
            [JsonProperty("Value")]
            public string Value { get; private set; }
        }
        #endregion
    }
}
