
namespace DeviceSettingsHeartbeatAddin.Model
{
    public class ToastMessageInfo
    {
        public string MsgId { get; set; }

        public string AssociationApp { get; set; }

        public string AppUserModelId { get; set; }

        public string PackageFamilyName { get; set; }

        public string LaunchProtocol { get; set; }
    }
}
