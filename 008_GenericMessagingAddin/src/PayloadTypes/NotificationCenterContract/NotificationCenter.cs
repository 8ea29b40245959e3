/*
 * Notification-center query options: whether to return a Count or the Content, and whether to
 * cover All or only Unread notifications.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;
using Newtonsoft.Json.Converters;

namespace GenericMessagingAddin.PayloadTypes.NotificationCenterContract
{
    public enum GetNotificationType
    {
        Count,
        Content
    }

    public enum GetNotificationCategory
    {
        All,
        Unread
    }
}
