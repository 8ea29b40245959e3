/*
 * Keeps key/value resources attached to messages in the resource table, each one tagged with a
 * ResourceType. Construction obtains the table from GetInstance and calls CreateTable. Reads log
 * failures and return an empty list, while add and remove go directly to the table and let
 * exceptions through.
 */
using GenericMessagingAddin.Services.Repositories.SQLite;
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;

namespace GenericMessagingAddin.Services.Repositories.Resources
{
    /// <summary>
    /// Immutable resource entry; its constructor takes the type before the key and value, and
    /// AddToResource follows that order.
    /// </summary>
    public struct ResourceItem
    {
        public Guid MessageId { get; }
        public string Key { get; }
        public string Value { get; }
        public ResourceType Type { get; }

        public ResourceItem(Guid messageId, ResourceType type, string resourceKey, string resouceValue)
        {
            MessageId = messageId;
            Key = resourceKey;
            Value = resouceValue;
            Type = type;
        }
    }
    public class MessageResourceRepository : IMessageResourcesAgent
    {
        private MessageResourceTable _resourceTable;

        public MessageResourceRepository()
        {
            Initialize();
        }

        /// <summary>
        /// Wraps the separate arguments into a ResourceItem in constructor order: message ID, type,
        /// key, value.
        /// </summary>
        public bool AddToResource(Guid messageId, ResourceType type, string key, string value)
        {
            ResourceItem resourceItem = new ResourceItem(messageId, type, key, value);
            return _resourceTable.AddToResource(resourceItem);
        }

        public IEnumerable<ResourceItem> GetAllResources()
        {
            IEnumerable<ResourceItem> resourceList = new List<ResourceItem>();

            try
            {
                resourceList = _resourceTable.GetAllResources();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(MessageResourceRepository)} : Message resources not retrived by {nameof(GetAllResources)}. ErrMsg:{ex.Message}");
            }

            return resourceList;
        }

        /// <summary>
        /// Returns the resources stored for the message, or an empty list after logging if the
        /// table throws.
        /// </summary>
        public IEnumerable<ResourceItem> GetResource(Guid messageId)
        {
            IEnumerable<ResourceItem> resourceList = new List<ResourceItem>();

            try
            {
                resourceList = _resourceTable.GetResources(messageId);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"{nameof(MessageResourceRepository)} : Message resources not retrived by {nameof(GetResource)} using messageId. ErrMsg:{ex.Message}");
            }

            return resourceList;
        }

        /// <summary>
        /// Takes only the message ID, so no key or type narrows the removal at this level.
        /// </summary>
        public bool RemoveFromResource(Guid messageId)
        {
            return _resourceTable.RemoveFromResource(messageId);
        }

        private void Initialize()
        {
            _resourceTable = MessageResourceTable.GetInstance();
            _resourceTable.CreateTable();
            LogUtil.Logger.Info($"{nameof(MessageResourceRepository)} : Action history has sucessfully initialized.");
        }
    }

}
