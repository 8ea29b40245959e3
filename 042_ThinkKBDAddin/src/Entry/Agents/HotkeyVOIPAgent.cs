/*
 * Supplies data for the voice-call hotkey feature: which keyboard version is present, whether that
 * version supports the feature, and which supported calling apps are installed. The raw version
 * number from BaseUtilityAgent is mapped to a KBDVersion, with KB_CS_MAX used when the number is
 * unknown or cannot be read. An app counts as installed when any registry path listed for it in
 * Constants exists. GetVOIPSettings returns that list with every selection cleared.
 */
using Evritra.VantageService.Utilities;
using System;
using System.Collections.Generic;
using ThinkKBDAddin.Entry.Utils;
using ThinkKBDAddin.PayloadTypes;

namespace ThinkKBDAddin.Entry.Agents
{
    public class HotkeyVOIPAgent
    {
        public KBDManagerContractConstants.KBDVersion GetKeyboardVersion()
        {
            // KB_CS_MAX is returned both when the read fails and when the number matches no case
            // below.
            KBDManagerContractConstants.KBDVersion retValue = KBDManagerContractConstants.KBDVersion.KB_CS_MAX;
            uint keyboardVersion = uint.MaxValue;
            BaseUtilityAgent baseUtilityAgent = new BaseUtilityAgent();
            try
            {
                if (baseUtilityAgent.GetKeyboardVersion(ref keyboardVersion))
                {
                    // Example: 0x102000 maps to KB_CS_20_E_Shutter, while 0x2001 matches no case
                    // and gives KB_CS_MAX.
                    switch (keyboardVersion)
                    {
                        case 0x2000:
                            retValue = KBDManagerContractConstants.KBDVersion.KB_CS_20;
                            break;
                        case 0x2400:
                            retValue = KBDManagerContractConstants.KBDVersion.KB_CS_24;
                            break;
                        case 0x1600:
                            retValue = KBDManagerContractConstants.KBDVersion.KB_CS_16;
                            break;
                        case 0x102000:
                            retValue = KBDManagerContractConstants.KBDVersion.KB_CS_20_E_Shutter;
                            break;
                        case 0x302000:
                            retValue = KBDManagerContractConstants.KBDVersion.KB_CS_20_Z13Z16;
                            break;
                        default:
                            retValue = KBDManagerContractConstants.KBDVersion.KB_CS_MAX;
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetKeyboardVersion error - " + ex.Message);
            }
            return retValue;
        }

        public bool GetCapabilty(ref int kbdVersion)
        {
            try
            {
                KBDManagerContractConstants.KBDVersion kbdVersionResult = this.GetKeyboardVersion();
                kbdVersion = (int)kbdVersionResult;
                LogUtil.Logger.Info(string.Format("GetVoipGetCapabilty - kbdVersion: {0}， {1}", kbdVersionResult, kbdVersion));
                // Only KB_CS_20 and KB_CS_20_E_Shutter count as capable. kbdVersion is set before
                // this test, so callers get the version even when false is returned. Example:
                // 0x302000 yields KB_CS_20_Z13Z16 and false.
                if (kbdVersionResult == KBDManagerContractConstants.KBDVersion.KB_CS_20 || kbdVersionResult == KBDManagerContractConstants.KBDVersion.KB_CS_20_E_Shutter)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetVoipGetCapabilty - error " + ex.Message);
            }
            return false;
        }

        public List<SupportedApp> GetInstalledAppList()
        {
            List<SupportedApp> appList = new List<SupportedApp>();
            try
            {
                bool skypeRegKeyFounded = false;
                // Skype is looked up under HKEY_LOCAL_MACHINE; the loop stops at the first path
                // that opens, so one match is enough.
                foreach (string regPath in Constants.RegInstallPath_Skype)
                {
                    skypeRegKeyFounded = RegistryHelper.IsRegPathExist(regPath, RegistryHelper.RegistryKeyType.LocalMachine);
                    if (skypeRegKeyFounded)
                    {
                        break;
                    }
                }
                SupportedApp skypApp = new SupportedApp() { AppName = Apps.Skype, IsAppInstalled = skypeRegKeyFounded };
                appList.Add(skypApp);
                LogUtil.Logger.Info(string.Format("HotkeyVOIPAgent GetInstalledAppList add skype AppName: {0}, IsAppInstalled: {1}, IsSelected: {2} ", skypApp.AppName, skypApp.IsAppInstalled, skypApp.IsSelected));

                bool teamsRegKeyFounded = false;                
                // Teams is looked up under HKEY_CURRENT_USER instead, with the same first-match
                // rule.
                foreach (string regPath in Constants.RegInstallPath_Teams)
                {
                    teamsRegKeyFounded = RegistryHelper.IsRegPathExist(regPath, RegistryHelper.RegistryKeyType.CurrentUser);
                    if (teamsRegKeyFounded)
                    {
                        break;
                    }
                }
                SupportedApp teamsApp = new SupportedApp() { AppName = Apps.Microsoft_Teams, IsAppInstalled = teamsRegKeyFounded };
                appList.Add(teamsApp);
                LogUtil.Logger.Info(string.Format("HotkeyVOIPAgent GetInstalledAppList add teams AppName: {0}, IsAppInstalled: {1}, IsSelected: {2} ", teamsApp.AppName, teamsApp.IsAppInstalled, teamsApp.IsSelected));
            }
            catch (Exception e)
            {
                // An exception leaves whatever was already added, so the list may hold fewer than
                // two entries.
                LogUtil.Logger.Error("HotkeyVOIPAgent GetAppList Error " + e.Message + " ");
            }

            return appList;
        }

        public List<SupportedApp> GetVOIPSettings()
        {
            List<SupportedApp> installedAppList = GetInstalledAppList();
            foreach (SupportedApp app in installedAppList)
            {
                // Selection is reset to false on every entry and no stored choice is read, so the
                // result reflects installation state only.
                app.IsSelected = false;
            }
            LogUtil.Logger.Info(string.Format("HotkeyVOIPAgent GetVOIPSettings installedAppList {0}", installedAppList?.Count));

            return installedAppList;
        }
    }
}
