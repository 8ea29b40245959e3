using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evritra.VantageService.Utilities;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.PayloadTypes.NotificationCenterContract;
using GenericMessagingAddin.Services.Badge;
using GenericMessagingAddin.Services.Repositories.NotificationCenter;
using GenericMessagingAddin.Services.Repositories.Resources;
using GenericMessagingAddin.Services.Transform;
using GenericMessagingAddin.Shared;
using GenericMessagingAddin.Shared.Utilities.Patterns.Ioc;
using GenericMessagingAddin.Utilities;

namespace GenericMessagingAddin.Services.NotificationCenter
{
    /// <summary>
    /// The in-app notification center: the notifications kept for the UI (added by callers, by
    /// toasts that expired or could not be shown), read, deleted and counted for the badge.
    /// </summary>
    public class NotificationCenterAgent
    {
        private const string InappPromoTileCategory = "InappPromoTile";
        private const string InappMessageTileCategory = "InappMessageTile";

        private static readonly Lazy<NotificationCenterAgent> Instance = new Lazy<NotificationCenterAgent>(() => new NotificationCenterAgent());
        private readonly WebAppNotificationRepository _repository = new WebAppNotificationRepository();

        private NotificationCenterAgent() { }

        public static NotificationCenterAgent GetInstance() => Instance.Value;

        /// <summary>
        /// "1" for clients that see Windows toast entries only, "2" for clients that see every type.
        /// </summary>
        public string CurrentNotificationCenterVersion { get; set; } = "1";

        public IEnumerable<WebAppNotification> GetNotifications(GetNotificationCategory category, Constants.SearchNotificationMessageType messageType)
        {
            bool? read = category == GetNotificationCategory.Unread ? false : (bool?)null;
            switch (messageType)
            {
                case Constants.SearchNotificationMessageType.All:
                    return _repository.GetNotifications(read, Constants.WebAppNotificationMessageType.All);
                case Constants.SearchNotificationMessageType.OnlyImage:
                    return _repository.GetNotifications(read, Constants.WebAppNotificationMessageType.OnlyImage);
                case Constants.SearchNotificationMessageType.OnlyText:
                    return _repository.GetNotifications(read, Constants.WebAppNotificationMessageType.OnlyText);
                case Constants.SearchNotificationMessageType.WindowsToastMessage:
                    return _repository.GetNotifications(read, Constants.WebAppNotificationMessageType.OnlyText)
                        .Where(x => !IsInappTile(x)).ToList();
                default:
                    return Enumerable.Empty<WebAppNotification>();
            }
        }

        public int GetNotificationsCount(GetNotificationCategory category, Constants.SearchNotificationMessageType messageType)
        {
            return GetNotifications(category, messageType).Count();
        }

        public WebAppNotification GetSingleNotification(Guid messageId)
        {
            return _repository.GetSingleNotification(messageId);
        }

        public bool DeleteNotifications(IEnumerable<Guid> messageIds)
        {
            var result = _repository.DeleteNotifications(messageIds);
            BadgeServiceHelper.GetInstance().UpdateBadges();
            return result;
        }

        public bool SetNotificationToRead(IEnumerable<Guid> messageIds)
        {
            var result = _repository.SetNotificationToRead(messageIds);
            BadgeServiceHelper.GetInstance().UpdateBadges();
            return result;
        }

        /// <summary>
        /// Marks the notifications read and returns those of them that are in-app tiles.
        /// </summary>
        public List<WebAppNotification> SetNotificationToReadAndReturnInappMsgs(IEnumerable<Guid> messageIds)
        {
            var ids = messageIds.ToList();
            SetNotificationToRead(ids);
            return ids.Select(id => _repository.GetSingleNotification(id)).Where(x => x != null && IsInappTile(x)).ToList();
        }

        public bool AddNotification(AddNotificationRequest request)
        {
            return Add(WebAppNotification.FromAddNotificationRequest(request), request.Id, "Add-Notification");
        }

        /// <summary>
        /// Adds a message that could not be shown as a toast, after filling in the resources
        /// that were stored for it.
        /// </summary>
        public bool AddNotification(Message message, string reason)
        {
            var resources = InstanceContainer.GetInstance().Resolve<IMessageResourcesAgent>()?.GetResource(message.Id);
            MessageResourceModifier.ResolveResource(resources, message, MachineInformationAgent.GetInstance().GetSystemInformation());
            return AddNotificationWithoutSubstitution(message, reason);
        }

        public bool AddNotificationWithoutSubstitution(Message message, string reason)
        {
            return Add(WebAppNotification.FromMessage(message), message.Id, reason);
        }

        public bool NeedMessageCenterPromoTile()
        {
            return !"false".Equals(DeviceFilterHelper.GetHypothesisGroup("MessageCenterPromoTile"), StringComparison.InvariantCultureIgnoreCase);
        }

        public bool NeedMessageCenterPromoTextTile()
        {
            return !"false".Equals(DeviceFilterHelper.GetHypothesisGroup("MessageCenterPromoTextTile"), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Daily: drops the notifications older than 30 days and refreshes the badge.
        /// </summary>
        public Task ManageDailyEvent()
        {
            var expired = _repository.GetExpiredNotification().Select(x => x.MessageId).ToList();
            LogUtil.Logger.Info($"NotificationCenterAgent: {expired.Count} expired notifications to delete");
            if (expired.Count > 0)
            {
                _repository.DeleteNotifications(expired);
            }
            BadgeServiceHelper.GetInstance().UpdateBadges();
            return Task.CompletedTask;
        }

        private bool Add(WebAppNotification notification, Guid messageId, string reason)
        {
            if (notification == null)
            {
                LogUtil.Logger.Warn($"NotificationCenterAgent: message {messageId} has no notification content ({reason})");
                return false;
            }
            LogUtil.Logger.Info($"NotificationCenterAgent: add message {messageId} ({reason})");
            var result = _repository.AddNotification(notification);
            BadgeServiceHelper.GetInstance().UpdateBadges();
            return result;
        }

        private static bool IsInappTile(WebAppNotification notification)
        {
            return InappPromoTileCategory.Equals(notification.Category, StringComparison.InvariantCultureIgnoreCase)
                || InappMessageTileCategory.Equals(notification.Category, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
