/*
 * Loads a built-in message for the given id from bundled resources, picking the resource by which
 * SLRecs message kind the id matches, and deserializes it into a Message.
 */
namespace GenericMessagingAddin.Utilities
{
    using GenericMessagingAddin.Model;
    using Evritra.VantageService.Utilities.SerializeUtil;
    using global::SLRecs;
    using System;

    internal class MessageAcquisitionHelper
    {
        public static Message GetMessageFromResource(Guid msgId)
        {
            string json = string.Empty;

            // The checks run in this order and the first match picks the resource. An id matching
            // none leaves json empty, so the method returns null, as it also does for an empty
            // resource.
            if (SLRecsSettingsAgent.GetInstance().IsSLRecsOnePageMessage(msgId))
            {
                json = ResourceLoader.GetInstance().GetSLRecsMessage("VantageSLRecsOnePage");
            }
            else if (SLRecsSettingsAgent.GetInstance().IsSLRecsTwoPageMessage(msgId))
            {
                json = ResourceLoader.GetInstance().GetSLRecsMessage("VantageSLRecs");
            }
            else if (SLRecsSettingsAgent.GetInstance().IsSLRecsOnePageWithoutVantageMessage(msgId))
            {
                json = ResourceLoader.GetInstance().GetSLRecsMessage("VantageSLRecsOnePageNoVantage");
            }

            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            return Serialization<Message>.FromJson(json);
        }
    }
}
