/*
 * Exposes BIOS queries and settings plus some Windows tasks behind one interface: restart, the
 * boot loading display, dialog handling, EFI partition mounting and drive free space. The provider
 * holds no state. It forwards each call straight to BiosHelper or WindowsHelper, so their results
 * reach the caller unchanged. Only the loading-display setter and the dialog handler add logging,
 * and only the dialog handler has logic of its own.
 */
using System;
using Evritra.VantageService.Utilities;
using SelveZo.SystemUtil;

namespace SelveZo.Bios
{
    public enum HandleType
    {
        Close = 0,
        Active = 1,
    }

    /// <summary>
    /// Each format is a separate bit, so several formats can be combined in one byte.
    /// </summary>
    public enum SupportedImage : byte
    {
        JPEG = 0x01,
        TGA = 0x02,
        PCX = 0x04,
        GIF = 0x08,
        BMP = 0x10,
        PNG = 0x20,
    }

    public enum BiosFunctionType
    {
        SetupUtility = 1,
        InterruptMenu = 2,
        SecureWipe = 3
    }

    public interface IBiosAssistantProvider
    {
        string GetHardwareInfo();
        string GetOriginalSpec();
        string GetCurrentSpec();
        string GetSupportFunction();
        bool SetBiosFunction(BiosFunctionType flag);
        bool RestartSystem();
        bool GetLogoDIYInfo(ref bool enable, ref byte format, ref uint width, ref uint height);
        uint GetLogoDIYVersion();
        bool SetLogoDIYSHA256(byte[] sha256);
        bool SetLogoDIYInfo(bool enable);
        bool ShowWindowsLoading(bool showLoading);
        bool IsShowWindowLoading();
        bool HandleOpenFileDialog(HandleType typ, string title);
        string ConfigEFIPartition(bool mount);
        long GetDriveFreeSpace(string deviceName);
    }

    /// <summary>
    /// Deriving from MarshalByRefObject lets a caller in another application domain use an instance
    /// through a proxy instead of a copy.
    /// </summary>
    public class BiosAssistantProvider : MarshalByRefObject, IBiosAssistantProvider
    {
        public bool RestartSystem()
        {
            return WindowsHelper.RestartSystem();
        }

        public string GetSupportFunction()
        {
            return BiosHelper.GetSupportFunction();
        }

        public bool SetBiosFunction(BiosFunctionType flag)
        {
            return BiosHelper.SetBiosFunction(flag);
        }

        public string GetHardwareInfo()
        {
            return BiosHelper.GetBiosHardwareInfo();
        }

        public string GetOriginalSpec()
        {
            return BiosHelper.GetOriginalSpec();
        }

        public string GetCurrentSpec()
        {
            return BiosHelper.GetCurrentSpec();
        }

        /// <summary>
        /// The helper fills the four ref arguments in place, and its bool result is returned as is.
        /// </summary>
        public bool GetLogoDIYInfo(ref bool enable, ref byte format, ref uint width, ref uint height)
        {
            return BiosHelper.GetLogoDIYInfo(ref enable, ref format, ref width, ref height);
        }

        public bool ShowWindowsLoading(bool showLoading)
        {
            // Logs the requested value together with the helper's result before returning that
            // result.
            var ret = WindowsHelper.ShowWindowsLoading(showLoading);
            LogUtil.Logger.Info($"Set ShowWindowsLoading {showLoading}, Result: {ret}");
            return ret;
        }

        public bool HandleOpenFileDialog(HandleType typ, string title)
        {
            LogUtil.Logger.Info($"HandleOpenFileDialog HandleType:{typ} title:{title}");

            // A null or empty title returns false before any window search is made.
            if (string.IsNullOrEmpty(title))
                return false;

            // #32770 is the Windows class name for standard dialog boxes, so only a dialog whose
            // title matches is found.
            var hWnd = WindowsHelper.FindWindow("#32770", title);
            if (hWnd == IntPtr.Zero)
            {
                LogUtil.Logger.Info($"HandleOpenFileDialog can not find dialog handle.");
                return false;
            }

            switch (typ)
            {
                case HandleType.Active:
                    return WindowsHelper.SetForegroundWindow(hWnd);
                case HandleType.Close:
                    return WindowsHelper.CloseWindow(hWnd);
                // Integers cast to HandleType that are neither Close nor Active end up here.
                default:
                    return false;
            }
        }

        public uint GetLogoDIYVersion()
        {
            return BiosHelper.GetLogoDIYVersion();
        }

        /// <summary>
        /// The hash bytes go to the helper as given, with no length check made here.
        /// </summary>
        public bool SetLogoDIYSHA256(byte[] sha256)
        {
            return BiosHelper.SetLogoDIYSHA256(sha256);
        }

        public bool IsShowWindowLoading()
        {
            return WindowsHelper.GetShowLoadingSetting();
        }

        public string ConfigEFIPartition(bool mount)
        {
            return WindowsHelper.ConfigEFIPartition(mount);
        }

        public bool SetLogoDIYInfo(bool enable)
        {
            return BiosHelper.SetLogoDIYInfo(enable);
        }

        public long GetDriveFreeSpace(string deviceName)
        {
            return WindowsHelper.GetDriveFreeSpace(deviceName);
        }
    }
}
