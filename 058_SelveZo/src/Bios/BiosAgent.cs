/*
 * Exposes BIOS and boot-logo operations by delegating to an injected IBiosAssistantProvider,
 * turning each provider failure into a logged warning or error plus a default result rather than
 * an exception. Spec strings come back from the provider as delimited text and are split into
 * DeviceSpec records by ParseDeviceSpec. The custom-logo flow has two steps: GetSelectLogo opens a
 * file dialog over RPC, returns a thumbnail plus a SHA-256 hex of the chosen file, and
 * SaveLogoFile then rejects the file if its hash has changed before copying it to the EFI
 * partition and writing the hash to firmware. Every EFI partition access is bracketed by
 * ConfigEFIPartition(true) and ConfigEFIPartition(false). A static timer shared by all instances
 * runs only while the selection dialog is pending and closes the dialog once a named mutex
 * disappears.
 */
using GarneVel;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Contract;
using SelveZo.PayloadTypes;
using SelveZo.SystemUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SelveZo.Bios
{
    /// <summary>
    /// Holds no state of its own besides the provider; the timer and its lock are static and
    /// therefore shared by every BiosAgent instance.
    /// </summary>
    class BiosAgent
    {
        /// <summary>
        /// Watch timer that exists only between TimerCreate and TimerDispose around a dialog
        /// request; null otherwise.
        /// </summary>
        static Timer timer = null;
        /// <summary>
        /// Guards creation and disposal of the static timer, because disposal can run on a timer
        /// thread while creation runs on the caller's thread.
        /// </summary>
        static object _lockInstace = new object();
        /// <summary>
        /// JSON body of the Do-SelectLogoDlg request, serialized as {"title":...,"filter":...}.
        /// </summary>
        public class SelectLogoDlgRequest : SerializeUtil.Serialization<SelectLogoDlgRequest>
        {
            [JsonProperty("title")]
            public string Title {get; set;}
            [JsonProperty("filter")]
            public string Filter { get; set; }
        }
        /// <summary>
        /// JSON payload expected back from the dialog request; only "filePath" is read.
        /// </summary>
        public class SelectLogoDlgResult : SerializeUtil.Serialization<SelectLogoDlgResult>
        {
            [JsonProperty("filePath")]
            public string FilePath { get; set; }
        }
        /// <summary>
        /// Every public operation goes through this provider; all methods assume it is non-null.
        /// </summary>
        private IBiosAssistantProvider _biosAssistantProvider = null;
        public BiosAgent(IBiosAssistantProvider biosProvider)
        {
            _biosAssistantProvider = biosProvider;
        }

        public HardwareInfo GetHardwareInfo(string payload, Action<Response> progressCallback = null)
        {
            HardwareInfo info = null;

            try
            {
                // A null or unparsable provider result, or a thrown exception, leaves info null
                // and triggers the fallback below.
                info = SerializeUtil.Serialization<HardwareInfo>.FromJson(_biosAssistantProvider.GetHardwareInfo());
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("GetHardwareInfo failed. " + ex.Message);
            }

            // The fallback fills each version field with the literal text "null" rather than a
            // null reference, so callers always receive a populated object.
            return info ?? new HardwareInfo()
            {
                AcpiVersion = "null",
                AmdPspVersion = "null",
                BiosVersion = "null",
                EcVersion = "null",
                MeVersion = "null",
                SmBiosVersion = "null",
                UefiVersion = "null"
            };
        }

        public DeviceSpec[] GetOriginalSpec(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                string strSpec = _biosAssistantProvider.GetOriginalSpec();
                // ParseDeviceSpec catches its own errors and returns a list in every case, so a
                // failure here can only come from the provider call.
                return ParseDeviceSpec(strSpec)?.ToArray();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("GetOriginalSpec failed. " + ex.Message);
            }

            // Reached only after an exception; the caller then gets an empty array, never null.
            return new List<DeviceSpec>().ToArray();
        }

        public DeviceSpec[] GetCurrentSpec(string payload, Action<Response> progressCallback = null)
        {
            try
            {
                string strSpec = _biosAssistantProvider.GetCurrentSpec();
                return ParseDeviceSpec(strSpec)?.ToArray();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("GetCurrentSpec failed. " + ex.Message);
            }

            return new List<DeviceSpec>().ToArray();
        }

        public bool SetSecureWipe()
        {
            try
            {
                // The three Set* methods differ only in the BiosFunctionType passed; any provider
                // exception maps to false.
                return _biosAssistantProvider.SetBiosFunction(BiosFunctionType.SecureWipe);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("SetSecureWipe failed. " + ex.Message);
            }

            return false;
        }

        public bool SetSetupUtility()
        {
            try
            {
                return _biosAssistantProvider.SetBiosFunction(BiosFunctionType.SetupUtility);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("SetSetupUtility failed. " + ex.Message);
            }

            return false;
        }

        public bool SetInterruptMenu()
        {
            try
            {
                return _biosAssistantProvider.SetBiosFunction(BiosFunctionType.InterruptMenu);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("SetInterruptMenu failed. " + ex.Message);
            }

            return false;
        }

        public BiosFunction GetSupportFunction()
        {
            BiosFunction support = null;
            try
            {
                // Base flags come from the provider JSON, but LogoDIY is always replaced by the
                // firmware version check below, even when the JSON carried its own value.
                support = SerializeUtil.Serialization<BiosFunction>.FromJson(_biosAssistantProvider.GetSupportFunction());
                // CheckLogoDIYVersion catches its own exceptions, so this flag is always available
                // when the provider call above succeeded.
                bool flag = CheckLogoDIYVersion();

                if (support != null)
                {
                    support.LogoDIY = flag;
                }
                else
                {
                    // A null parse result still yields an object carrying only the version-derived
                    // LogoDIY flag; its other flags keep their type defaults.
                    support = new BiosFunction { LogoDIY = flag };
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("GetSupportFunction failed. " + ex.Message);
            }

            // Reached with null only when the provider call or the parse threw, giving all-false
            // capabilities.
            return support ?? new BiosFunction()
            {
                BiosAssistant = false,
                InterruptMenu = false,
                SecureWipe = false,
                SetupUtility = false,
                LogoDIY = false
            };
        }

        public bool RestartSystem()
        {
            try
            {
                return _biosAssistantProvider.RestartSystem();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("RestartSystem failed. " + ex.Message);
            }

            return false;
        }

        public LogoDIYInfo GetLogoDIYInfo()
        {
            // Locals start at neutral defaults so that a failure part way through still returns
            // whatever was filled before the exception.
            bool logoDIYEnabled = false;
            uint horizontalResolution = 0;
            uint verticalResolution = 0;
            byte supportedFormat = 0;
            bool showWindowsLoading = false;
            long freeEFISpace = 0;
            string[] supportedFormatList = null;

            try
            {
                // The provider writes the enable flag, the format bitmask and the panel resolution
                // through the ref arguments; its bool result is ignored here.
                _biosAssistantProvider.GetLogoDIYInfo(ref logoDIYEnabled, ref supportedFormat, ref horizontalResolution, ref verticalResolution);
                LogUtil.Logger.Info($"GetLogoDIYInfo logoDIYEnabled:{logoDIYEnabled} supportedFormat:{supportedFormat} supportWidth:{horizontalResolution} supportHeight:{verticalResolution}");
                showWindowsLoading = _biosAssistantProvider.IsShowWindowLoading();
                // Converts the format bitmask into display strings; see GetSupportedFormat for the
                // bit test.
                supportedFormatList = GetSupportedFormat(supportedFormat);
                // Mounts and unmounts the EFI partition itself, so it must run outside any other
                // mount bracket in this method.
                freeEFISpace = GetEFIFreeSpace();
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetLogoDIYInfo failed. " + ex.Message);
            }

            return new LogoDIYInfo()
            {
                LogoDIYEnabled = logoDIYEnabled,
                VerticalResolution = verticalResolution,
                HorizontalResolution = horizontalResolution,
                LogoSupportFormat = supportedFormatList,
                ShowWindowsLoading = showWindowsLoading,
                FreeEFISpace = freeEFISpace
            };
        }

        public LogoSettingError SetLogoDIY(string imagePath, uint defaultWidth, uint defaultHeight, string fileHash)
        {
            // Thin public entry; every validation and write happens in SaveLogoFile.
            return SaveLogoFile(imagePath, defaultWidth, defaultHeight, fileHash);
        }

        public bool RecoveryLogo()
        {
            bool res = false;
            try
            {
                // Mounting returns a drive letter; an empty result aborts before anything is
                // deleted.
                string strEFIPartition = _biosAssistantProvider.ConfigEFIPartition(true);
                if (string.IsNullOrEmpty(strEFIPartition)) throw new IOException("The EFI partition is not mounted.");
                string dirPath = Path.Combine(strEFIPartition + @":\", @"EFI\Evritra\Logo");
                if (Directory.Exists(dirPath))
                {
                    // Removes the whole custom-logo directory recursively before firmware logo DIY
                    // is switched off, so the stored file and the firmware flag are cleared
                    // together.
                    Directory.Delete(dirPath, true);
                }
                // res turns true only when the firmware flag is cleared; a failed deletion skips
                // this call and leaves res false.
                res = _biosAssistantProvider.SetLogoDIYInfo(false);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("RecoveryLogo failed. " + ex.Message);
            }
            finally
            {
                // Unmounting sits in finally so that the partition is released even when mounting,
                // deletion or the firmware call fails.
                _biosAssistantProvider.ConfigEFIPartition(false);
            }

            LogUtil.Logger.Info($"RecoveryLogo Recovery logo: {res}");
            return res;
        }

        public bool ShowWindowsLoading(bool showLoading)
        {
            try
            {
                return _biosAssistantProvider.ShowWindowsLoading(showLoading);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("ShowWindowsLoading failed " + ex.Message);
            }

            return false;
        }

        public LogoResponse GetCurrentLogo(double sizeRatio)
        {
            string logoFilePath = string.Empty;
            string current_logo_base64 = string.Empty;
            int width = 0;
            int height = 0;
            long file_size = 0;
            // Pre-filled with empty and zero values, which are what the caller receives when no
            // logo file exists or any step fails.
            LogoResponse response = new LogoResponse()
            {
                LogoBase64 = current_logo_base64,
                Width = width,
                Height = height,
                FileSize = file_size
            };

            try
            {
                string strEFIPartition = _biosAssistantProvider.ConfigEFIPartition(true);
                if (string.IsNullOrEmpty(strEFIPartition)) throw new IOException("The EFI partition is not mounted.");
                string logoDir = Path.Combine(strEFIPartition + @":\", @"EFI\Evritra\Logo");
                // A missing Logo directory makes GetFiles throw, which the catch treats like "no
                // custom logo" and returns the empty response.
                string[] logoFiles = Directory.GetFiles(logoDir, "mylogo_*");
                if (logoFiles != null && logoFiles.Length > 0)
                {
                    // Only the first mylogo_* match is read, so SaveLogoFile writes its output
                    // under this same prefix.
                    logoFilePath = logoFiles[0];
                    // width and height are filled by the thumbnail helper through ref, together
                    // with the Base64 thumbnail scaled by sizeRatio.
                    current_logo_base64 = CommonUtils.MakeThumbnailBase64(logoFilePath, sizeRatio, ref width, ref height);
                    FileInfo info = new FileInfo(logoFilePath);
                    file_size = info.Length;

                    response.LogoBase64 = current_logo_base64;
                    response.Width = width;
                    response.Height = height;
                    response.FileSize = file_size;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetCurrentLogoDIY failed. " + ex.Message);
            }
            finally
            {
                // Always releases the EFI mount taken above, including after an exception.
                _biosAssistantProvider.ConfigEFIPartition(false);
            }

            return response;
        }
        /// <summary>
        /// Asks another process over RPC to show an open-file dialog and returns the chosen path,
        /// or an empty string on cancel or any failure.
        /// </summary>
        public string SelectLogoDlg(string title, string filter)
        {
            try
            {
                string filepath = string.Empty;
                // The client is addressed by a fixed identifier string; the reply is parsed as a
                // JSON Response envelope.
                RpcClient imageSelectClient = new RpcClient("8EEFA2E8-D033-4A08-A484-139C0B09371D");
                var selectLogoDlgreq = new SelectLogoDlgRequest();
                selectLogoDlgreq.Title = title;
                selectLogoDlgreq.Filter = filter;
                Request request = new Request(){ Contract = "Productivity.Utility", Command = "Do-SelectLogoDlg", Payload = selectLogoDlgreq.ToJson()};
                string jstr = imageSelectClient.MakeRequest(request.ToJson(), null, null);
                LogUtil.Logger.Info(jstr);
                // A null payload (for example a cancelled dialog) leaves filepath empty instead of
                // failing the deserialization.
                string payload = Response.FromJson(jstr).Payload;

                if (payload != null)
                {
                    filepath = SerializeUtil.Serialization<SelectLogoDlgResult>.FromJson(payload).FilePath;
                }
                LogUtil.Logger.Info(filepath.ToString());

                return filepath;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Info(ex.ToString());
                // Every failure, including RPC, parse and null dereference, collapses to an empty
                // path, which GetSelectLogo treats as "nothing selected".
                return string.Empty;
            }
        }

        static void TimerCreate()
        {
            lock (_lockInstace)
            {
                // Fires immediately and then every 1500 ms until disposed.
                timer = new Timer(CheckMutexCallback, null, 0, 1500);
            }
        }

        static void TimerDispose()
        {
            lock (_lockInstace)
            {
                // Null-safe, so calling it twice (from the callback and then from GetSelectLogo)
                // has no effect the second time.
                timer?.Dispose();
                timer = null;
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread; when the named mutex is gone it stops its own timer and
        /// asks the event dispatcher to close the logo dialog.
        /// </summary>
        static void CheckMutexCallback(Object state)
        {
            bool bExist = CheckMutexExists("VantageMultiClientDetect_9790249F-C719-4FC8-A281-DEF0259D0D34");
            if (!bExist){
                TimerDispose();
                Entry.Dispatcher.EventDispatcher.CloseLogoDlg();
            }
            LogUtil.Logger.Warn($"CheckMutexCallback: {bExist}");
        }

        /// <summary>
        /// Opening and immediately disposing the handle tests existence only; any exception, not
        /// just not-found, is reported as false.
        /// </summary>
        static bool CheckMutexExists(string name)
        {
            try
            {
                using (Mutex.OpenExisting(name))
                {
                    LogUtil.Logger.Info("CheckMutexExists: true");
                    return true;
                }
            }
            catch
            {
                LogUtil.Logger.Info("CheckMutexExists: false");
                return false;
            }
        }
        public LogoResponse GetSelectLogo(double ratio, string title, string allFilterName)
        {
            // Every field is pre-set to an empty or zero value, so a failure or a cancelled
            // selection returns a well-formed but blank response.
            LogoResponse response = new LogoResponse()
            {
                LogoBase64 = string.Empty,
                LogoFilePath = string.Empty,
                Height = 0,
                Width = 0,
                FileSize = 0,
                FileHash = string.Empty
            };

            bool logoDIYEnabled = false;
            uint horizontalResolution = 0;
            uint verticalResolution = 0;
            byte supportedFormat = 0;
            try
            {
                // Firmware is queried only for the supported-format bitmask used to build the
                // dialog filter; the resolution values are not used here.
                _biosAssistantProvider.GetLogoDIYInfo(ref logoDIYEnabled, ref supportedFormat, ref horizontalResolution, ref verticalResolution);
                string dlgFilter = MakeDialogFilter(supportedFormat, allFilterName);
                // The dialog title is handed to the dispatcher before the request so that the
                // dispatcher has it while the dialog is open.
                Entry.Dispatcher.EventDispatcher.LogoSelectDialogTitle = title;
                // The mutex watch runs only for the duration of the dialog request; an exception
                // thrown by SelectLogoDlg is impossible because it catches everything, so
                // TimerDispose is always reached after TimerCreate unless this line itself throws.
                TimerCreate();
                string filepath = SelectLogoDlg(title, dlgFilter);
                TimerDispose();
                int width = 0;
                int height = 0;
                long file_size = 0;

                if (!string.IsNullOrEmpty(filepath))
                {
                    FileInfo imageInfo = new FileInfo(filepath);
                    if (imageInfo.Exists)
                    {
                        // A path that no longer exists keeps file_size at 0, which skips the
                        // thumbnail below.
                        file_size = imageInfo.Length;
                    }
                    string base64 = string.Empty;
                    // The thumbnail is built only for non-empty files within
                    // CommonUtils.MaxSupportedImageSize; an oversized file still returns its path,
                    // size and hash, with an empty Base64 and zero dimensions.
                    if (file_size > 0 && file_size <= CommonUtils.MaxSupportedImageSize)
                    {
                        base64 = CommonUtils.MakeThumbnailBase64(filepath, ratio, ref width, ref height);
                    }
                    string fileHash = string.Empty;
                    // The hash is taken even when the thumbnail was skipped; SaveLogoFile later
                    // recomputes the hash in the same hex form and refuses to save if the two
                    // differ.
                    byte[] sha256 = CommonUtils.GetSHA256(filepath);
                    if (sha256 != null)
                    {
                        fileHash = CommonUtils.ConvertByte2Hex(sha256);
                    }

                    response.LogoBase64 = base64;
                    response.LogoFilePath = filepath;
                    response.Height = height;
                    response.Width = width;
                    response.FileSize = file_size;
                    response.FileHash = fileHash;
                }
                else
                {
                    LogUtil.Logger.Warn("GetSelectLogo got an empty path.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("GetSelectLogo failed " + ex.Message);
                
            }

            return response;
        }

        public bool HandleOpenFileDialog(HandleType typ, string title)
        {
            try
            {
                // Pure pass-through to the provider; exceptions map to false.
                return _biosAssistantProvider.HandleOpenFileDialog(typ, title);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("HandleOpenFileDialog failed. " + ex.Message);
            }

            return false;
        }

        private List<DeviceSpec> ParseDeviceSpec(string strDevSpec)
        {
            List<DeviceSpec> deviceSpec = new List<DeviceSpec>();
            try
            {
                LogUtil.Logger.Info("ParseDeviceSpec " + strDevSpec);
                // Expected input shape is entries separated by ';', each "type:name,serial"; a
                // null input yields an empty list via the else branch.
                string[] arrDevSpec = strDevSpec?.Split(';');
                if (arrDevSpec != null && arrDevSpec.Length > 0)
                {
                    foreach (var dev in arrDevSpec)
                    {
                        string[] keyvalue = dev?.Split(':');
                        // Entries with an empty or whitespace type, such as the empty tail after a
                        // trailing ';', are skipped.
                        string type = keyvalue?[0]?.Trim();
                        if (!string.IsNullOrEmpty(type))
                        {
                            // Split(':') breaks on every colon, so only the text between the first
                            // and second colon is used as the name part; the same holds for commas
                            // below.
                            string strName = keyvalue != null && keyvalue.Length > 1 ? keyvalue[1] : string.Empty;
                            string[] nameandsn = strName?.Split(',');
                            string partName = nameandsn?[0];
                            string serial = nameandsn != null && nameandsn.Length > 1 ? nameandsn[1] : string.Empty;
                            serial = serial?.Trim();
                            // Removes the serial from the part name only when it occurs after
                            // position 0; an empty serial gives IndexOf 0 and is left alone.
                            // Example: "SSD:Foo 123,123" gives type "SSD", serial "123", IndexOf
                            // 4, so the part name "Foo 123" becomes "Foo".
                            if (serial != null && partName?.IndexOf(serial) > 0)
                            {
                                partName = partName.Replace(serial, string.Empty);
                            }
                            partName = partName?.Trim();

                            DeviceSpec spec = new DeviceSpec()
                            {
                                Type = type,
                                PartName = partName,
                                SerialNum = serial
                            };
                            deviceSpec.Add(spec);
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Warn("ParseDeviceSpec failed.");
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("ParseDeviceSpec Exception. " + ex.Message);
            }

            return deviceSpec;
        }

        private bool CheckLogoDIYVersion()
        {
            try
            {
                // Major version is in the high 16 bits and minor in the low 16; for example
                // 0x00020003 unpacks to 2.3.
                uint packedVersion = _biosAssistantProvider.GetLogoDIYVersion();
                uint majorVer = (packedVersion & 0xFFFF0000) >> 16;
                uint minorVer = packedVersion & 0xFFFF;
                LogUtil.Logger.Info($"CheckLogoDIYVersion version: {majorVer}.{minorVer}");
                // Logo DIY counts as supported from version 2.3 upward: 3.0 gives true, 2.3 gives
                // true, 2.2 gives false, 1.x gives false.
                if (majorVer > 2)
                {
                    return true;
                }

                if (majorVer == 2)
                {
                    return minorVer >= 3;
                }

                return false;
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Warn("CheckLogoDIYVersion() failed. " + ex.Message);
            }

            // Reached only after an exception, which is reported as unsupported.
            return false;
        }

        private long GetEFIFreeSpace()
        {
            string sEFIPartition = _biosAssistantProvider.ConfigEFIPartition(true);
            // Result is the drive's free bytes minus 67,108,864 (64 MiB), so it is negative when
            // less than that is free.
            long freeSpace = _biosAssistantProvider.GetDriveFreeSpace(sEFIPartition) - 64 * 1024 * 1024;
            // Unlike the other mount brackets, this unmount is not in finally, so an exception
            // from GetDriveFreeSpace propagates to GetLogoDIYInfo with the partition still
            // mounted.
            _biosAssistantProvider.ConfigEFIPartition(false);

            return freeSpace;
        }

        private LogoSettingError SaveLogoFile(string imagePath, uint defaultWidth, uint defaultHeight, string fileHash)
        {
            LogoSettingError typ = LogoSettingError.None;
            FileInfo imageInfo = new FileInfo(imagePath);
            // The existence and hash checks run before the EFI partition is mounted, so these
            // early returns need no unmount.
            if (!imageInfo.Exists)
            {
                typ = LogoSettingError.FileNotExist;
                LogUtil.Logger.Info("SaveLogoFile FileNotExist.");
                return typ;
            }

            byte[] sha256 = CommonUtils.GetSHA256(imagePath);
            if (sha256 == null)
            {
                typ = LogoSettingError.CalcSHA256Failed;
                LogUtil.Logger.Info("SaveLogoFile calc SHA256 result: null.");
                return typ;
            }
            string curHash = CommonUtils.ConvertByte2Hex(sha256);
            // An empty expected hash, an empty computed hash or any mismatch is treated as the
            // file having changed since selection, and nothing is written.
            if (string.IsNullOrEmpty(fileHash) || string.IsNullOrEmpty(curHash) || curHash != fileHash)
            {
                typ = LogoSettingError.SelectedFileChanged;
                LogUtil.Logger.Info(imagePath + " SHA256 before: " + fileHash + "; after: " + curHash);
                return typ;
            }

            try
            {
                bool logoDIYEnabled = false;
                byte supportedFormat = 0;
                uint horizontalResolution = 0;
                uint verticalResolution = 0;
                bool res = _biosAssistantProvider.GetLogoDIYInfo(ref logoDIYEnabled, ref supportedFormat, ref horizontalResolution, ref verticalResolution);
                LogUtil.Logger.Info($"SaveLogoFile GetLogoDIYInfo screen size: {res} {logoDIYEnabled} {supportedFormat} {horizontalResolution}x{verticalResolution} ");
                // The values are unsigned, so this test only catches 0; firmware that reports no
                // resolution falls back to the caller's defaults, which then drive both the size
                // check and the file name.
                if (horizontalResolution <= 0 || verticalResolution <= 0)
                {
                    horizontalResolution = defaultWidth;
                    verticalResolution = defaultHeight;
                }
                string ext = Path.GetExtension(imagePath);
                string realExt = string.Empty;
                string strEFIPartition = _biosAssistantProvider.ConfigEFIPartition(true);
                if (string.IsNullOrEmpty(strEFIPartition)) throw new IOException("The EFI partition is not mounted.");
                // CheckImage runs after mounting, so its failure still passes through finally and
                // unmounts.
                typ = CheckImage(imagePath, horizontalResolution, verticalResolution, ref realExt);
                if (typ == LogoSettingError.None)
                {
                    // When content sniffing finds a real type different from the path's extension,
                    // the sniffed extension is used for the saved file.
                    if (!string.IsNullOrEmpty(realExt) && realExt != "Unknown" && ext != realExt)
                    {
                        ext = realExt;
                    }
                    // Saved as mylogo_WIDTHxHEIGHT plus extension, for example
                    // mylogo_1920x1080.png, under EFI\Evritra\Logo on the mounted partition,
                    // matching the prefix GetCurrentLogo searches for.
                    string targetPath = Path.Combine(strEFIPartition + @":\", @"EFI\Evritra\Logo", string.Format("mylogo_" + $"{horizontalResolution}x{verticalResolution}") + ext);
                    WindowsHelper.ClearDirectory(targetPath);
                    LogUtil.Logger.Info("SaveLogoFile source path = " + imagePath + "; dest path = " + targetPath);
                    WindowsHelper.CopyToDirectory(imagePath, targetPath);
                    // The firmware is updated only after the copy succeeds; a copy exception skips
                    // this and returns OtherException.
                    typ = SetBiosData(sha256);
                    if (typ != LogoSettingError.None)
                    {
                        // If the firmware rejects the hash or the enable flag, the copied file is
                        // cleared again so no unused logo stays on the partition.
                        WindowsHelper.ClearDirectory(targetPath);
                        LogUtil.Logger.Info("SaveLogoFile Set logo failed, clear target dir " + targetPath + ".");
                    }
                }
                else
                {
                    LogUtil.Logger.Info("SaveLogoFile " + imagePath + " is not available.");
                }
            }
            catch (Exception ex)
            {
                // Any exception after the hash check, including an unmounted partition, is
                // reported as OtherException and overrides any earlier status.
                typ = LogoSettingError.OtherException;
                LogUtil.Logger.Error("SaveLogoFile Save logo to EFI failed. " + ex.Message);
            }
            finally
            {
                _biosAssistantProvider.ConfigEFIPartition(false);
                LogUtil.Logger.Info("Save logo to EFI finished.");
            }
            return typ;
        }

        private LogoSettingError SetBiosData(byte[] sha256)
        {
            LogoSettingError typ = LogoSettingError.None;
            // The hash is written first and logo DIY is enabled only after it succeeds; failure at
            // either step gives SetBiosFailed, and a hash failure skips enabling.
            bool res = _biosAssistantProvider.SetLogoDIYSHA256(sha256);
            LogUtil.Logger.Info($"SaveLogoFile Set SHA256 result: {res}");
            if (res)
            {
                res = _biosAssistantProvider.SetLogoDIYInfo(true);
                LogUtil.Logger.Info($"SaveLogoFile enable logo DIY: {res}");
                if (!res)
                {
                    typ = LogoSettingError.SetBiosFailed;
                }
            }
            else
            {
                typ = LogoSettingError.SetBiosFailed;
            }

            return typ;
        }

        private string MakeDialogFilter(byte supportedFormat, string allPicFilter)
        {
            // Builds a Windows file-dialog filter: an "all pictures" entry listing every supported
            // pattern, then one entry per format. For a format whose display string is x, the
            // entry is X(*.x)|*.x; the JPEG entry also lists *.jpg.
            string[] supportList = GetSupportedFormat(supportedFormat);
            string filter = string.Empty;
            string pictureExt = string.Empty;
            string jpegstr = SupportedImage.JPEG.Display();
            if (supportList != null && supportList.Length > 0)
            {
                foreach(var ext in supportList)
                {
                    if (!string.IsNullOrEmpty(filter))
                    {
                        filter += "|";
                    }
                    if (ext == jpegstr)
                    {
                        filter += ext.ToUpper() + "(*." + ext.ToLower() + ";*.jpg)|*." + ext.ToLower() + ";*.jpg";
                    }
                    else
                    {
                        filter += ext.ToUpper() + "(*." + ext.ToLower() + ")|*." + ext.ToLower();
                    }
                    if (!string.IsNullOrEmpty(pictureExt))
                    {
                        pictureExt += ";";
                    }
                    pictureExt += "*." + ext.ToLower();
                    if (ext == jpegstr)
                    {
                        pictureExt += ";*.jpg";
                    }
                }
                // The combined entry is prepended, for example
                // allPicFilter(*.x;*.y)|*.x;*.y|X(*.x)|*.x|Y(*.y)|*.y. With no supported format
                // the filter stays empty.
                filter = allPicFilter + "(" + pictureExt + ")|" + pictureExt + "|" + filter;
            }
            return filter;
        }

        private LogoSettingError CheckImage(string imagePath, uint screenWidth, uint screenHeight, ref string realExt)
        {
            LogoSettingError typ = LogoSettingError.None;
            // Checks run in order (real image, then size against the screen, then actual format)
            // and stop at the first failure, whose code is returned.
            if (CommonUtils.IsImage(imagePath))
            {
                typ = CommonUtils.CheckImageSizeExceeded(imagePath, screenWidth, screenHeight);
                if (typ == LogoSettingError.None)
                {
                    // realExt is filled through ref even when the format is rejected, and
                    // SaveLogoFile reads it only when the result is None.
                    if (!CommonUtils.CheckImageExt(imagePath, ref realExt))
                    {
                        typ = LogoSettingError.UnsupportedImage;
                    }
                    LogUtil.Logger.Info("CheckImage " + imagePath + " real ext: " + realExt);
                }
                else
                {
                    LogUtil.Logger.Info("CheckImage " + imagePath + "  size exceed.");
                }
            }
            else
            {
                typ = LogoSettingError.NotRealImage;
                LogUtil.Logger.Info("CheckImage " + imagePath + " is not a image file.");
            }

            return typ;
        }

        private string[] GetSupportedFormat(byte formats)
        {
            List<string> supportedFormatList = new List<string>();
            // Formats are tested in the fixed order BMP, GIF, PNG, JPEG, which is the order used
            // by the dialog filter and the info list.
            ParseSupportedFormat(supportedFormatList, formats, SupportedImage.BMP);
            ParseSupportedFormat(supportedFormatList, formats, SupportedImage.GIF);
            ParseSupportedFormat(supportedFormatList, formats, SupportedImage.PNG);
            ParseSupportedFormat(supportedFormatList, formats, SupportedImage.JPEG);

            return supportedFormatList.ToArray();
        }

        private void ParseSupportedFormat(List<string> supportedFormatList, byte formats, SupportedImage imageType)
        {
            // A format is added only when all of its enum bits are present in the firmware
            // bitmask.
            if ((byte)(imageType & (SupportedImage)formats) == (byte)imageType)
            {
                supportedFormatList.Add(imageType.Display());
            }
        }
    }
}
