/*
 * Asynchronous access to campaign-digest messages, either all of them at once or a single one
 * looked up by its Guid.
 */
using GenericMessagingAddin.Model;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace GenericMessagingAddin.Services.Cloud
{
    public interface ICampaignDigestManager
    {
        Task<IEnumerable<Message>> GetAllMessagesAsync();
        Task<Message> GetMessageAsync(Guid messageId);
    }
}
