/*
 * Internal store of MessageInformationItem entries. It can add an entry, read all entries, read by
 * message Guid with or without an association string, and remove by Guid plus association. Add and
 * remove report success as bool.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace GenericMessagingAddin.Services.Repositories.Messages
{
    interface IMessageInformationAgent
    {
        bool AddToInformation(MessageInformationItem item);

        IEnumerable<MessageInformationItem> GetAllMessageInformation();

        IEnumerable<MessageInformationItem> GetMessageInformation(Guid messageId, string association);

        IEnumerable<MessageInformationItem> GetMessageInformation(Guid messageId);

        bool RemoveInformation(Guid messageId, string association);
    }
}
