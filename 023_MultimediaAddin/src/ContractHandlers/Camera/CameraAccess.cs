using System.Threading.Tasks;
using Evritra.VantageService.Utilities.LogUtil;

namespace MultimediaAddin.ContractHandlers.Camera
{
    /// <summary>
    /// Camera privacy and background blur as the user set them (HKCU, per user), and Windows'
    /// own camera permission (the webcam consent store).
    /// </summary>
    public class CameraAccess
    {
        public const string RegPath = @"Software\Evritra\VantageService\AddinData\MultimediaAddin\Camera";
        public const string ConsentPath = @"Software\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\webcam";

        public static CameraAccess Instance { get; } = new CameraAccess();

        public bool GetPrivacy()
        {
            return CommonRequest.ReadRegBool(RegPath, "Privacy");
        }

        public void SetPrivacy(bool on)
        {
            CommonRequest.WriteRegBool(RegPath, "Privacy", on);
        }

        public int GetBGBlur()
        {
            return CommonRequest.ReadRegDword(RegPath, "BGBlur");
        }

        public void SetBGBlur(int mode)
        {
            CommonRequest.WriteRegDword(RegPath, "BGBlur", mode);
        }

        /// <summary>
        /// True unless Windows denies camera access to apps ("Deny").
        /// </summary>
        public bool GetPermission()
        {
            return CommonRequest.ReadRegString(ConsentPath, "Value") != "Deny";
        }

        public Task RestoreDefaultAsync(string payload)
        {
            return Task.Run(() =>
            {
                LogUtil.Logger.Info("Camera RestoreDefault " + payload);
                SetPrivacy(false);
                SetBGBlur(0);
            });
        }
    }
}
