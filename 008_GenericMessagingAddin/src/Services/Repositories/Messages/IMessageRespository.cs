/*
 * Message storage contract. It reads messages asynchronously, all of them or one by Guid. It adds
 * and removes message and digest files synchronously, returning bool despite the Async suffix.
 * AddMessageFileAsync accepts an optional new file name, which defaults to an empty string.
 */
using GenericMessagingAddin.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    public interface IMessageRespository
    {
        Task<IEnumerable<Message>> GetAllMessagesAsync();
        Task<Message> GetMessageAsync(Guid messageId);

        bool AddMessageFileAsync(FileInfo file, string newFileName = "");
        bool RemoveMessageAsync(Guid messageId);

        bool AddDigestFileAsync(FileInfo file);
        bool RemoveDigestAsync(Guid digestId);
    }
}
