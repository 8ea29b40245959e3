using Evritra.VantageService.Utilities;
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using ThinkKBDAddin.PayloadTypes;

namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// Keeps the user-defined keys under HKCU, where the hotkey driver reads them: one subkey per key
    /// type (its UserDefinedKeyType value) holding the ActionType, and below it one subkey per launch
    /// file, named by the file ID, holding the file and its security information.
    /// </summary>
    internal class UserDefinedKeyAgent
    {
        private const string UDKRegistryNode = @"SOFTWARE\Evritra\KBDManager\UserDefinedKey";
        private const string ActionTypeValue = "ActionType";
        private const string PathValue = "Path";
        private const string DisplayNameValue = "DisplayName";
        private const string IsApplicationValue = "IsApplication";

        private static readonly object syncRoot = new object();
        private static volatile UserDefinedKeyAgent instance;

        public static UserDefinedKeyAgent Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new UserDefinedKeyAgent();
                    }
                }
                return instance;
            }
        }

        public string ActionType { get; set; }

        public string CurrentUDKType { get; set; }

        /// <summary>The launch file last added or picked; empty when none is.</summary>
        public SelectFileInfo UpdatedSelectFileInfo { get; private set; } = new SelectFileInfo();

        public bool InitializedForAppSelector { get; private set; }

        /// <summary>
        /// Creates the subkey of every key type, with no action, where it is missing.
        /// </summary>
        public bool Initialize()
        {
            try
            {
                for (int i = 0; i < (int)UserDefinedKeyTypeEnum.MAX; i++)
                {
                    using (RegistryKey typeKey = Registry.CurrentUser.CreateSubKey(UDKRegistryNode + "\\" + i))
                    {
                        if (typeKey.GetValue(ActionTypeValue) == null)
                        {
                            typeKey.SetValue(ActionTypeValue, ((int)UserDefinedKeyOptionEnum.NONE).ToString());
                        }
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("UserDefinedKeyAgent Initialize: " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The app selector window is scaled per monitor, like the process that starts it.
        /// </summary>
        public void InitForAppSelectorDlg()
        {
            try
            {
                NativeMethods.SetProcessDpiAwareness((int)DpiAwareness.PerMonitorAware);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Warn("InitForAppSelectorDlg: " + ex.Message);
            }
            InitializedForAppSelector = true;
        }

        /// <summary>
        /// Writes each key type's action; with a file, adds it as a new launch file of each type.
        /// </summary>
        public bool UpdateUDKTypeList(UDKTypeList udkTypeList, SelectFileInfo fileInfo)
        {
            bool result = true;
            foreach (UDKType udkType in udkTypeList.Items)
            {
                SettingList settings = udkType.UDKSettingsList.FirstOrDefault();
                string type = settings?.Items.Find(x => x.key == KBDManagerContractConstants.Get.UserDefinedKeyType)?.value;
                string action = settings?.Items.Find(x => x.key == KBDManagerContractConstants.Get.UserDefinedKeyActionType)?.value;
                if (string.IsNullOrEmpty(type))
                {
                    continue;
                }
                try
                {
                    using (RegistryKey typeKey = Registry.CurrentUser.CreateSubKey(UDKRegistryNode + "\\" + type))
                    {
                        if (action != null)
                        {
                            typeKey.SetValue(ActionTypeValue, action);
                        }
                        if (fileInfo != null)
                        {
                            fileInfo.FileID = Guid.NewGuid().ToString("B");
                            RegistryKey fileKey = typeKey.CreateSubKey(fileInfo.FileID);
                            using (fileKey)
                            {
                                WriteLaunchFile(ref fileKey, fileInfo);
                            }
                            UpdatedSelectFileInfo = fileInfo;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("UpdateUDKTypeList: " + ex.Message);
                    result = false;
                }
            }
            return result;
        }

        private void WriteLaunchFile(ref RegistryKey fileKey, SelectFileInfo fileInfo)
        {
            fileKey.SetValue(PathValue, fileInfo.FilePath ?? string.Empty);
            fileKey.SetValue(DisplayNameValue, fileInfo.DisplayName ?? string.Empty);
            fileKey.SetValue(IsApplicationValue, fileInfo.IsApplication ? 1 : 0);

            FileSecurityAgent securityAgent = new FileSecurityAgent();
            SecurityInfo securityInfo = new SecurityInfo { SelectApplicationMethod = fileInfo.SelectApplicationMethod };
            if (fileInfo.VerificationType == SecurtityType.UserConsent.ToString())
            {
                // The user accepted an unsigned file: its hash is kept, sealed to this user.
                securityInfo.Type = SecurtityType.UserConsent;
                using (SHA256 sha = SHA256.Create())
                using (FileStream stream = File.OpenRead(fileInfo.FilePath))
                {
                    securityInfo.SHA256HashValue = sha.ComputeHash(stream);
                }
                securityInfo.DpApiValue = ProtectedData.Protect(securityInfo.SHA256HashValue, null, DataProtectionScope.CurrentUser);
            }
            else if (File.Exists(fileInfo.FilePath))
            {
                securityAgent.GetSecurityInfoFromFile(fileInfo.FilePath, ref securityInfo);
            }
            securityAgent.WriteSecurityInfoToRegistry(ref fileKey, securityInfo);
        }

        /// <summary>
        /// Whether filePath is already a launch file of the key type; launchFile gets its file ID.
        /// </summary>
        public bool IsLaunchAppFileExist(string udkType, string filePath, ref string launchFile)
        {
            try
            {
                using (RegistryKey typeKey = Registry.CurrentUser.OpenSubKey(UDKRegistryNode + "\\" + udkType))
                {
                    if (typeKey == null)
                    {
                        return false;
                    }
                    foreach (string fileId in typeKey.GetSubKeyNames())
                    {
                        using (RegistryKey fileKey = typeKey.OpenSubKey(fileId))
                        {
                            if (string.Equals(fileKey?.GetValue(PathValue) as string, filePath, StringComparison.OrdinalIgnoreCase))
                            {
                                launchFile = fileId;
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("IsLaunchAppFileExist: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Makes the launch file of the current key type the selected one; null clears the selection.
        /// </summary>
        public void ResetLaunchFileInfo(string launchFile)
        {
            SelectFileInfo fileInfo = new SelectFileInfo();
            if (launchFile != null)
            {
                using (RegistryKey fileKey = Registry.CurrentUser.OpenSubKey(UDKRegistryNode + "\\" + CurrentUDKType + "\\" + launchFile))
                {
                    if (fileKey != null)
                    {
                        fileInfo.FileID = launchFile;
                        fileInfo.FilePath = fileKey.GetValue(PathValue) as string;
                        fileInfo.DisplayName = fileKey.GetValue(DisplayNameValue) as string;
                        fileInfo.IsApplication = Convert.ToInt32(fileKey.GetValue(IsApplicationValue, 0)) == 1;
                    }
                }
            }
            UpdatedSelectFileInfo = fileInfo;
        }

        /// <summary>
        /// Every key type with its action and its launch files (file ID and display name).
        /// </summary>
        public UDKTypeList GetUDKTypeList()
        {
            UDKTypeList udkTypeList = new UDKTypeList();
            using (RegistryKey root = Registry.CurrentUser.OpenSubKey(UDKRegistryNode))
            {
                if (root == null)
                {
                    return udkTypeList;
                }
                foreach (string type in root.GetSubKeyNames())
                {
                    using (RegistryKey typeKey = root.OpenSubKey(type))
                    {
                        UDKType udkType = new UDKType();
                        SettingList settings = new SettingList();
                        settings.Items.Add(new Setting { key = KBDManagerContractConstants.Get.UserDefinedKeyType, value = type });
                        settings.Items.Add(new Setting { key = KBDManagerContractConstants.Get.UserDefinedKeyActionType, value = typeKey.GetValue(ActionTypeValue) as string });
                        udkType.UDKSettingsList.Add(settings);

                        FileList files = new FileList();
                        foreach (string fileId in typeKey.GetSubKeyNames())
                        {
                            using (RegistryKey fileKey = typeKey.OpenSubKey(fileId))
                            {
                                files.Items.Add(new FileSetting { key = fileId, value = fileKey.GetValue(DisplayNameValue) as string });
                            }
                        }
                        udkType.UDKFileList.Add(files);
                        udkTypeList.Items.Add(udkType);
                    }
                }
            }
            return udkTypeList;
        }

        /// <summary>
        /// Removes a launch file from a key type; false when it is not there.
        /// </summary>
        public bool DeleteLaunchFile(string udkType, string fileId)
        {
            if (string.IsNullOrEmpty(udkType) || string.IsNullOrEmpty(fileId))
            {
                return false;
            }
            using (RegistryKey typeKey = Registry.CurrentUser.OpenSubKey(UDKRegistryNode + "\\" + udkType, true))
            {
                if (typeKey == null || !typeKey.GetSubKeyNames().Contains(fileId))
                {
                    return false;
                }
                typeKey.DeleteSubKeyTree(fileId);
            }
            if (UpdatedSelectFileInfo.FileID == fileId)
            {
                UpdatedSelectFileInfo = new SelectFileInfo();
            }
            return true;
        }
    }
}
