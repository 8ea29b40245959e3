namespace SmartInteractAddin.PayloadTypes.Toast
{
    /// <summary>
    /// The message id, the registry key of its display record and the app that a toast is shown for.
    /// </summary>
    public class ToastMessageInfo
    {
        public string MsgId { get; set; }

        public string RegKeyPath { get; set; }

        public string AssociationApp { get; set; }

        public string AppUserModelId { get; set; }

        public string PackageFamilyName { get; set; }

        public string LaunchProtocol { get; set; }
    }
}
