/*
 * Defines the XML shape of a toast notification and a repository over the web-app notification
 * table. The Toast classes map to a toast element with launch and activationType attributes, a
 * visual binding holding texts, images and a group, and an actions list, all for use with
 * XmlSerializer. WebAppNotificationRepository gets its table from GetInstance and creates it on
 * construction. Adding is serialized by a static event, so the exists check and the insert or
 * update that follows run as one step across all instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GenericMessagingAddin.Model;
using GenericMessagingAddin.Services.Repositories.SQLite;
using Evritra.VantageService.Utilities;
using System.Xml.Serialization;

namespace GenericMessagingAddin.Services.Repositories.NotificationCenter
{
    /// <summary>
    /// Root of the toast XML; launch and activationType are written as attributes, and actions as
    /// an actions element with one action child per entry.
    /// </summary>
    [XmlRoot(ElementName = "toast")]
    public class Toast
    {
        [XmlElement(ElementName = "visual")]
        public TemplateDataVisual Visual;
        [XmlAttribute("launch")]
        public string Launch;
        [XmlAttribute("activationType")]
        public string ActivationType;
        [XmlArray("actions")]
        [XmlArrayItem("action")]
        public TemplateDataActions[] Actions;
    }

    public class TemplateDataActions
    {
        [XmlAttribute("activationType")]
        public string Type { get; set; }

        [XmlAttribute("content")]
        public string Content { get; set; }

        [XmlAttribute("arguments")]
        public string Arguments { get; set; }
    }

    public class TemplateDataVisual
    {
        [XmlElement(ElementName = "binding")]
        public Binding Binding { get; set; }
    }

    /// <summary>
    /// Texts and Images use XmlElement on lists, so each entry becomes a repeated text or image
    /// element directly under binding, with no wrapper element.
    /// </summary>
    public class Binding
    {
        [XmlElement(ElementName = "text")]
        public List<string> Texts { get; set; }

        [XmlElement(ElementName = "image")]
        public List<Image> Images { get; set; }
        [XmlElement(ElementName = "group")]
        public Group Group { get; set; }
    }

    public class Group
    {
        [XmlElement(ElementName = "subgroup")]
        public SubGroup SubGroup { get; set; }
    }
    public class SubGroup
    {
        [XmlElement(ElementName = "text")]
        public string Text { get; set; }
    }
    public class Image
    {
        [XmlAttribute("src")]
        public string Url;
    }

    public class WebAppNotificationRepository
    {
        private WebAppNotificationTable _notificationTable;

        /// <summary>
        /// Starts signaled so the first caller passes. Being static, it is one gate shared by every
        /// repository instance, which lets only one AddNotification run at a time.
        /// </summary>
        private static readonly AutoResetEvent _addActionAutoResetEvent = new AutoResetEvent(true);

        public WebAppNotificationRepository()
        {
            Initialize();
        }

        /// <summary>
        /// Inserts a new notification, or updates it when one with the same MessageId already
        /// exists. Any exception is logged and returns false, and the finally block always signals
        /// the gate so a failure cannot leave later adds blocked.
        /// </summary>
        public bool AddNotification(WebAppNotification notification)
        {
            try
            {
                _addActionAutoResetEvent.WaitOne();
                if (_notificationTable.ExistsNotifications(notification.MessageId))
                {
                    return UpdateNotification(notification);
                }
                return _notificationTable.AddNotification(notification);
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("WebAppNotificationRepository : Error while add notification: " + e.Message);
                return false;
            }
            finally
            {
                _addActionAutoResetEvent.Set();
            }
        }

        /// <summary>
        /// Tries every ID even after a failure and returns false if any one failed; a null sequence
        /// throws from ToList.
        /// </summary>
        public bool SetNotificationToRead(IEnumerable<Guid> messageIds)
        {
            bool result = true;
            messageIds.ToList().ForEach(mId =>
            {
                if (!_notificationTable.SetNotificationToRead(mId))
                {
                    result = false;
                }
            });
            return result;
        }

        public WebAppNotification GetSingleNotification(Guid msgId)
        {
            return _notificationTable.GetSingleNotification(msgId);
        }

        /// <summary>
        /// With All, the result is every text notification plus at most one image notification, the
        /// first one the table returns. For example, 3 text and 2 image rows give 4 items. Any
        /// other enum value yields an empty sequence.
        /// </summary>
        public IEnumerable<WebAppNotification> GetNotifications(bool? read, Constants.WebAppNotificationMessageType msgType = Constants.WebAppNotificationMessageType.All)
        {
            switch (msgType)
            {
                case Constants.WebAppNotificationMessageType.All:
                    List<WebAppNotification> lstAllMessages = _notificationTable.GetNotifications(read, Constants.WebAppNotificationMessageType.OnlyText).ToList();
                    List<WebAppNotification> lstAllImages = _notificationTable.GetNotifications(read, Constants.WebAppNotificationMessageType.OnlyImage).ToList();
                    if (lstAllImages.Any())
                    {
                        lstAllMessages.Add(lstAllImages[0]);
                    }
                    return lstAllMessages;
                case Constants.WebAppNotificationMessageType.OnlyImage:
                    return _notificationTable.GetNotifications(read, Constants.WebAppNotificationMessageType.OnlyImage);
                case Constants.WebAppNotificationMessageType.OnlyText:
                    return _notificationTable.GetNotifications(read, Constants.WebAppNotificationMessageType.OnlyText);
                default:
                    return Enumerable.Empty<WebAppNotification>();
            }
        }

        public IEnumerable<WebAppNotification> GetExpiredNotification()
        {
            // Reads all types with read left null and filters with IsExpired; the filter runs
            // lazily, only when the result is enumerated.
            return _notificationTable.GetNotifications(null, Constants.WebAppNotificationMessageType.All).Where(x => x.IsExpired());
        }

        public int GetNotificationCount(bool? read = null)
        {
            return _notificationTable.GetNotificationCount(read);
        }

        public IEnumerable<WebAppNotification> GetInappPromoTileNotifications()
        {
            return _notificationTable.GetInappPromoTileNotifications();
        }

        /// <summary>
        /// IDs that don't exist only log a warning and do not make the result false; only a failed
        /// delete of an existing notification does.
        /// </summary>
        public bool DeleteNotifications(IEnumerable<Guid> messageIds)
        {
            bool result = true;
            foreach (var messageId in messageIds)
            {
                if (!_notificationTable.ExistsNotifications(messageId))
                {
                    LogUtil.Logger.Warn("WebAppNotificationRepository : notification id to delete not found");
                }
                else if (!_notificationTable.DeleteNotification(messageId))
                {
                    result = false;
                }
            }
            return result;
        }

        private bool UpdateNotification(WebAppNotification notification)
        {
            return _notificationTable.UpdateNotification(notification);
        }

        private void Initialize()
        {
            _notificationTable = WebAppNotificationTable.GetInstance();
            _notificationTable.CreateTable();
            LogUtil.Logger.Info("WebAppNotificationRepository : Notification has sucessfully initialized.");
        }
    }
}
