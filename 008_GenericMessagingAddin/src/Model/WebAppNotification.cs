/*
 * Notification record sent to the web app as JSON. It is built by one of three factories: from an
 * AddNotificationRequest, from a Message whose TemplateData is toast XML, or from a database
 * DataRow. Id is the database row and is kept out of JSON, while MessageId is serialized as "id".
 * Launch holds the actions as an already-serialized JSON string. When no last-update time is
 * given, it defaults to Timestamp. IsExpired measures age from Timestamp.
 */
using GenericMessagingAddin.PayloadTypes.NotificationCenterContract;
using GenericMessagingAddin.Services.Repositories.NotificationCenter;
using GenericMessagingAddin.Utilities;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;

namespace GenericMessagingAddin.Model
{
    public class WebAppNotification : Serialization<WebAppNotification>
    {
        #region constructors
        /// <summary>
        /// Private, so instances are made only through the factory methods. Passing 0 for
        /// lastUpdateTime means "not given".
        /// </summary>
        private WebAppNotification(int? id, Guid messageId, string title, string content, string initiative, long timestamp, bool read, string launch, string image = null, Constants.WebAppNotificationMessageType messageType = Constants.WebAppNotificationMessageType.OnlyText, string category = null, long lastUpdateTime = 0)
        {
            Id = id;
            MessageId = messageId;
            Title = title;
            Content = content;
            Initiative = initiative;
            Timestamp = timestamp;
            Read = read;
            Launch = launch;
            Image = image;
            MessageType = messageType;
            Category = category;
            // Example: FromAddNotificationRequest passes no lastUpdateTime, so it gets 0 and
            // LastUpdateTime ends up equal to the creation timestamp.
            LastUpdateTime = lastUpdateTime == 0 ? timestamp : lastUpdateTime;
        }
        #endregion

        #region properties
        [JsonIgnore]
        public int? Id { get; set; } // db row id

        [JsonProperty("id")]
        public Guid MessageId { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("initiative")]
        public string Initiative { get; set; }

        [JsonProperty("timestamp")]
        public long Timestamp { get; set; }

        [JsonProperty("read")]
        public bool Read { get; set; }

        /// <summary>
        /// Serialized under "actions" as a JSON string containing serialized
        /// WebAppNotificationActions, not as a nested object.
        /// </summary>
        [JsonProperty("actions")]
        public string Launch { get; set; }

        [JsonProperty("image")]
        public string Image { get; set; }

        [JsonProperty("type")]
        public Constants.WebAppNotificationMessageType MessageType { get; set; }

        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("lastUpdateTime")]
        public long LastUpdateTime { get; set; }
        #endregion

        #region Factory Methods
        public static WebAppNotification FromAddNotificationRequest(AddNotificationRequest request)
        {
            // Creates an unread, text-only notification stamped with the current Unix seconds and
            // no image. The request's Actions are serialized into Launch.
            return new WebAppNotification(null, request.Id, request.Title, request.Content, request.Initiative, DateTimeOffset.UtcNow.ToUnixTimeSeconds(), false, JsonConvert.SerializeObject(request.Actions), category: request.Category);
        }

        /// <summary>
        /// Returns null when the template XML deserializes to null. Malformed XML makes
        /// GetTemplateDataXml throw instead.
        /// </summary>
        public static WebAppNotification FromMessage(Message message)
        {

            var templateData = GetTemplateDataXml(message.TemplateData);
            if (templateData == null)
            {
                return null;
            }
            var title = templateData.Visual.Binding.Texts.FirstOrDefault();
            // Example: texts ["A","B","C"] give title "A" and content "B". With only ["A"],
            // content comes from Group.SubGroup.Text, or null if either is missing.
            var content = templateData.Visual.Binding.Texts.Count >= 2 ? templateData.Visual.Binding.Texts.ElementAt(1) : templateData.Visual.Binding.Group?.SubGroup?.Text;
            var timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return new WebAppNotification(null, message.Id, title, content, message.Initiative, timestamp, false, GetActionsJson(templateData), category: message.Category);
        }

        /// <summary>
        /// Returns null unless the template has at least one text and one image. Content is empty
        /// and the type is OnlyImage.
        /// </summary>
        public static WebAppNotification FromInappPromoMessage(Message message)
        {
            // Similar to FromMessage action but we send only data with text and image.
            var templateData = GetTemplateDataXml(message.TemplateData);
            if (templateData == null)
            {
                return null;
            }
            if (templateData.Visual.Binding.Texts.Count < 1)
            {
                return null;
            }
            if (templateData.Visual.Binding.Images.Count < 1)
            {
                return null;
            }
            var title = templateData.Visual.Binding.Texts.FirstOrDefault();
            Image image = templateData.Visual.Binding.Images.FirstOrDefault();
            // We show promotion message to end user for 30 days, we save (set Timestamp) promotion message 30 days in advance than end message display date.
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Timestamp and LastUpdateTime are deliberately swapped in the constructor call below:
            // the shifted end date becomes Timestamp and the current time becomes LastUpdateTime.
            var lastUpdateTime = timestamp;
            if (!string.IsNullOrEmpty(message.DisplayEndDate))
            {
                if (DateTimeOffset.TryParse(message.DisplayEndDate, out DateTimeOffset end))
                {
                    // Example: an end date 40 days ahead gives a Timestamp 10 days ahead, so
                    // IsExpired turns true only after the end date. An unparsable or empty end
                    // date leaves Timestamp at now.
                    end = end - new TimeSpan(30, 0, 0, 0);
                    lastUpdateTime = end.ToUnixTimeSeconds();
                }
            }

            return new WebAppNotification(null, message.Id, title, string.Empty, message.Initiative, lastUpdateTime, false, GetActionsJson(templateData), image.Url, Constants.WebAppNotificationMessageType.OnlyImage, message.Category, timestamp);
        }

        /// <summary>
        /// Convert.ToString turns a DBNull column into an empty string. The integer, Guid and
        /// boolean conversions throw on DBNull or bad text, and that exception reaches the caller.
        /// </summary>
        public static WebAppNotification FromDataRow(DataRow row)
        {
            var id = Convert.ToInt32(row["Id"]);
            var messageId = new Guid(Convert.ToString(row["MessageID"]));
            var title = Convert.ToString(row["Title"]);
            var content = Convert.ToString(row["Content"]);
            var initiative = Convert.ToString(row["Initiative"]);
            var timestamp = Convert.ToInt64(row["TimeStamp"]);
            var read = Convert.ToBoolean(row["Read"]);
            var launch = Convert.ToString(row["Launch"]);
            string image = Convert.ToString(row["Image"]);
            var messageType = Convert.ToString(row["MessageType"]);
            Constants.WebAppNotificationMessageType messageTypeCategory = Constants.WebAppNotificationMessageType.OnlyText;
            // Only the stored text "2" means OnlyImage; any other value, including an empty or
            // NULL column, gives OnlyText.
            if (!string.IsNullOrEmpty(messageType) && messageType == "2")
            {
                messageTypeCategory = Constants.WebAppNotificationMessageType.OnlyImage;
            }
            var categoryKeyFormater = Convert.ToString(row["Category"]);

            var lastUpdateTimeColumns = Convert.ToString(row["LastUpdateTime"]);
            long lastUpdateTime = timestamp;
            // A NULL or empty LastUpdateTime column falls back to the row's TimeStamp.
            if (!string.IsNullOrEmpty(lastUpdateTimeColumns))
            {
                lastUpdateTime = Convert.ToInt64(row["LastUpdateTime"]);
            }
            return new WebAppNotification(id, messageId, title, content, initiative, timestamp, read, launch, image, messageTypeCategory, categoryKeyFormater, lastUpdateTime);
        }
        #endregion

        #region helper methods

        /// <summary>
        /// True only when strictly more than 30 days have passed since Timestamp. Example: 31 days
        /// old is expired, while exactly 30 days is not. A future Timestamp gives a negative age
        /// and is never expired.
        /// </summary>
        public bool IsExpired()
        {
            DateTimeOffset timestamp = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64(Timestamp));

            // Return true if the notification is older than 30 days
            return (DateTimeOffset.UtcNow - timestamp).TotalDays > 30;
        }

        /// <summary>
        /// Buttons map each template action's Content, Type and Arguments, and become null when
        /// Actions is null. The body action is chosen by whether Launch and ActivationType are
        /// present.
        /// </summary>
        private static string GetActionsJson(Toast templateData)
        {
            var webAppActions = new WebAppNotificationActions
            {
                Buttons = templateData.Actions?.Select(a => new Model.WebAppNotificationAction { Name = a.Content, Type = a.Type, Parameter = a.Arguments }).ToArray()
            };

            if (string.IsNullOrWhiteSpace(templateData.Launch))
            {
                // If a value doesn't exists, set background as the type
                webAppActions.Body = new Model.WebAppNotificationAction
                {
                    Name = string.Empty,
                    Type = "background",
                    Parameter = "activationType=background"
                };
                return JsonConvert.SerializeObject(webAppActions);
            }
            else if (string.IsNullOrWhiteSpace(templateData.ActivationType))
            {
                webAppActions.Body = new Model.WebAppNotificationAction
                {
                    Name = string.Empty,
                    Type = GetLaunchType(templateData.Launch),
                    Parameter = templateData.Launch
                };
                return JsonConvert.SerializeObject(webAppActions);
            }

            // Both values are present, so ActivationType is used as given, with Launch as the
            // parameter.
            webAppActions.Body = new Model.WebAppNotificationAction
            {
                Name = string.Empty,
                Type = templateData.ActivationType,
                Parameter = templateData.Launch
            };
            return JsonConvert.SerializeObject(webAppActions);
        }

        private static string GetLaunchType(string launch)
        {
            const string Background = "background";
            const string Protocol = "protocol";
            var launchType = Background;
            try
            {
                if (Uri.TryCreate(launch, UriKind.Absolute, out Uri result))
                {
                    launchType = Protocol;
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info("Exception while GetLaunchType. ErrMsg: " + ex.Message);
            }
            return launchType;
        }

        /// <summary>
        /// Deserializes the whole string as a Toast. XmlSerializer throws InvalidOperationException
        /// on invalid XML, and that exception propagates to FromMessage and FromInappPromoMessage.
        /// </summary>
        private static Toast GetTemplateDataXml(string xml)
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Toast));
            Toast templateData;
            using (TextReader reader = new StringReader(xml))
            {
                templateData = (Toast)serializer.Deserialize(reader);
            }

            return templateData;
        }
        #endregion
    }
}
