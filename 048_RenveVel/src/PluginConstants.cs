using System;
using System.IO;

namespace RenveVel
{
    /// <summary>
    /// The add-in's fixed names, ids, paths and limits, reached through the one instance Get.
    /// </summary>
    public sealed class PluginConstants
    {
        public static PluginConstants Get { get; } = new PluginConstants();

        private PluginConstants()
        {
        }

        public string CustomeMessageActionName => "RenveVel.MessageAction";

        public string DataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Evritra", "Vantage", "AddinData", "RenveVel");

        public string PluginUserDataPath => Path.Combine(DataFolder, "UserData.xml");

        public string PluginXmlDataName => "PluginXmlData.xml";

        public string WiFiSecurityRegistryKey => @"Software\Evritra\RenveVel";

        public string VantageFamilyName => "E046963F.EvritraCompanion_k1h2ywk1493x8";

        public string VantageLeFamilyName => "E046963F.EvritraSettingsforEnterprise_k1h2ywk1493x8";

        public string NotificationIDGreenNetworkConnected => "6C5D2B3E-0A41-4C1F-9E0B-1F4C6E2D7A01";

        public string NotificationIDYellowNetworkConnected => "6C5D2B3E-0A41-4C1F-9E0B-1F4C6E2D7A02";

        public string NotificationIDRedNetworkConnected => "6C5D2B3E-0A41-4C1F-9E0B-1F4C6E2D7A03";

        public string NotificationIDPromoteToEnable => "6C5D2B3E-0A41-4C1F-9E0B-1F4C6E2D7A04";

        public string NotificationIDPromoteToEnable2 => "6C5D2B3E-0A41-4C1F-9E0B-1F4C6E2D7A05";

        public string NotificationIDTurnedOffAlert => "6C5D2B3E-0A41-4C1F-9E0B-1F4C6E2D7A06";

        public string URLProtocolToChangeNetworkConnection => "ms-availablenetworks:";

        public string URLProtocolToEnableWiFiSecurity => "evritra-companion:SECURITY?page=WiFiSecurity";

        public int MaxCountForAssessedNetworkHistory => 100;

        public int MaxCountForUnAssessedNetworkHistory => 50;

        public TimeSpan MaxTimeSpanForUnAssessedNetworkHistory => TimeSpan.FromDays(30);

        public TimeSpan MinTimeSpanBetweenNormalConnectAndDisconnect => TimeSpan.FromSeconds(3);
    }
}
