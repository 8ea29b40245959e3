/*
 * Reads ResourceItem entries, all of them or those for one message Guid; Substitution is the only
 * ResourceType.
 */
using System;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Resources
{
    public enum ResourceType : int
    {
        Substitution
    }

    public interface IMessageResourcesAgent
    {
        IEnumerable<ResourceItem> GetAllResources();

        IEnumerable<ResourceItem> GetResource(Guid messageId);
    }
}
