/*
 * Undoes the add-in's display changes when it is being removed. Restore sends the agent a request
 * that sets all three dimmer settings back to defaults, and PerformUninstall follows it by
 * deleting the mode config file from the user's local app-data folder. The result reports only
 * whether both steps finished without an exception.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Evritra.VantageService.Utilities.EventHub;
using Evritra.VantageService.Utilities.LogUtil;
using System.IO;
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using PelvaTia.ContractHandlers.Spectrum.Agents;
using PelvaTia.PayloadTypes.Spectrum;
using Spectrum.Contract;
using System.Threading;

namespace PelvaTia.Entry.Dispatcher
{
    public static class Uninstaller
    {
        private const string strEvritraDisplayPath = "Evritra\\Vantage\\AddinData\\PelvaTia";
        private const string strSpectrumConfigFile = "ModeConfig.ini";

        private static bool SpectrumClearConfigFiles()
        {
            bool isSuccess = true;
            try
            {
                string localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                // Built from the local app-data folder plus a fixed relative path ending in
                // ModeConfig.ini.
                string strConfigFile = localAppDataPath + "\\Evritra\\Vantage\\AddinData\\PelvaTia\\ModeConfig.ini";

                // File.Delete does not throw for a missing file, so an already-cleaned folder
                // still counts as success; other IO errors return false.
                File.Delete(strConfigFile);                 
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            return isSuccess;
        }        

        private static bool Restore()
        {
            
            // The ModeList is sent empty; only the three dimmer entries carry settings.
            DisplaySettingsRequestPayload restorePayload = new DisplaySettingsRequestPayload();
            restorePayload.List = new Spectrum.Contract.SettingList();
            restorePayload.ModeList = new Spectrum.Contract.DisplayModeList();
            // Each dimmer entry is sent with enabled "True", timer "0", trigger "None" and an
            // empty value and errorCode.
            restorePayload.List.Items.Add(new Spectrum.Contract.Setting { key = "TaskbarDimmer", value = string.Empty, enabled = "True", timer = "0", trigger = "None", errorCode = string.Empty });
            restorePayload.List.Items.Add(new Spectrum.Contract.Setting { key = "BackgroundDimmer", value = string.Empty, enabled = "True", timer = "0", trigger = "None", errorCode = string.Empty });
            restorePayload.List.Items.Add(new Spectrum.Contract.Setting { key = "DisplayDimmer", value = string.Empty, enabled = "True", timer = "0", trigger = "None", errorCode = string.Empty });            
            SpectrumSettingsAgent.SetDisplaySettings(restorePayload);
            // Waits 100 ms after the set call, so the file deletion in PerformUninstall starts at
            // least that long after it.
            Thread.Sleep(100);
            
            // Always returns true; failures surface only as exceptions, which PerformUninstall
            // catches.
            return true;             
        }
        public static bool PerformUninstall()
        {
            bool isSuccess = true;
            try
            {
                // Restore runs first; if it throws, the config file stays in place and the result
                // is false.
                Restore();                
                if (!SpectrumClearConfigFiles())
                {
                    isSuccess = false;
                }
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            return isSuccess;
        }        
    }
}
