/*
 * Defines identifiers and text for the discovery page toast: two message IDs, the resource keys
 * for its title, description and button, and literal Chinese and English versions of those same
 * three texts.
 */
namespace DeviceSettingsHeartbeatAddin.Toast
{
    public partial class Constants
    {
        // 2019 TP Toast or Notification
        public static readonly string DiscoveryPageMessageId = "D8AC1708-20C8-4433-8025-22DF0827361D";

        public static readonly string DiscoveryPageToastTitle = "DiscoveryPageToastTitle";

        public static readonly string DiscoveryPageToastDescription = "DiscoveryPageToastDesc";

        public static readonly string DiscoveryPageToastExplorerMoreButton = "ExplorerMore";

        public static readonly string ByDiscoveryPageMessageId = "086BAE95-864F-463B-A6BB-5F272E3955F1";

        /// <summary>
        /// The literals pair up by prefix: chTitle with enTitle, chDescription with enDescription,
        /// and chExplorerMore with enExplorerMore.
        /// </summary>
        public static readonly string chTitle = "欢迎使用联想笔记本";
        public static readonly string chDescription = "探索所有预装应用、功能特性及定制设置，让您快速玩转新电脑。";
        public static readonly string chExplorerMore = "探索更多";
        public static readonly string enTitle = "Welcome to Evritra PC";
        public static readonly string enDescription = "Explore all the apps, features, and controls that make your laptop work better for you.";
        public static readonly string enExplorerMore = "Explorer more";
    }
}
