/*
 * Lets the user pick a file or an app for a user-defined key and reports the pick back. Handle
 * finds the request type and the first UDK type's key type and action type, stores the last two on
 * the shared UserDefinedKeyAgent, and runs InvokeFileOrAppSelectorDialogProc. For request type "0"
 * that runs on a new STA thread. The dialog step either saves the selection through
 * UpdateUDKTypeList or resets the launch file info. Handle then builds its response from the
 * agent's UpdatedSelectFileInfo, so the reply reflects whatever state the dialog step left there.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.Contract;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evritra.VantageService.Utilities.LogUtil;
using ThinkKBDAddin.PayloadTypes;
using ThinkKBDAddin.Entry.Agents;
using System.Linq;
using ThinkKBDAddin.Entry;
using System.Windows.Forms;
using System.Threading;

namespace ThinkKBDAddin.ContractHandlers.KBDManagerHandler
{
    class SetKBDManagerSettingsLong
    {
        public static Response Handle(string payload, Action<Response> progressCallback = null)
        {
            string udkTypeValue;
            string actionType;
            // The request must hold at least one RequestList entry and one UDKTypeList entry. Both
            // are indexed at [0] with no null or count check.
            KBDManagerSettingsRequest req = JsonConvert.DeserializeObject<KBDManagerSettingsRequest>(payload);
            Logger.Info("--SetKBDManagerSettingsLong() :" + payload);

            KBDManagerSettingsResponse response = new KBDManagerSettingsResponse();

            // requestType must be present whenever the UDK type and action type settings are,
            // because its value is read below without a check.
            Setting requestType = req.RequestList[0].Items.Find(x => x.key == KBDManagerContractConstants.Get.Type);

            UDKType udkType = req.UDKTypeList[0].Items.FirstOrDefault();
            if (udkType != null)
            {
                Setting typeSetting = udkType.UDKSettingsList[0].Items.Find(x => x.key == KBDManagerContractConstants.Get.UserDefinedKeyType);
                if (typeSetting != null)
                {
                    Setting actionTypeSetting = udkType.UDKSettingsList[0].Items.Find(x => x.key == KBDManagerContractConstants.Get.UserDefinedKeyActionType);
                    if (actionTypeSetting != null)
                    {
                        // Both values are written to the singleton before any dialog opens.
                        UserDefinedKeyAgent.Instance.ActionType = actionTypeSetting.value;
                        UserDefinedKeyAgent.Instance.CurrentUDKType = typeSetting.value;

                        if (UserDefinedKeyAgent.Instance.ActionType != null && UserDefinedKeyAgent.Instance.CurrentUDKType != null)
                        {
                            udkTypeValue = typeSetting.value;
                            actionType = actionTypeSetting.value;
                            Logger.Info("--SetKBDManagerSettingsLong() requestType.value:" + requestType.value + ",udkTypeValue:" + udkTypeValue + ",actionType:" + actionType);
                          
                            // Only the exact text "0" takes the thread path. The dialog procedure
                            // parses the type as a number, so "00" still opens the file dialog,
                            // but without the STA thread.
                            if(requestType.value.Equals("0"))
                            {
                                Thread browseFolderThread = new Thread(() => {
                                    InvokeFileOrAppSelectorDialogProc(requestType.value, udkTypeValue, actionType);
                        }); 
                                // Windows Forms dialogs need a single-threaded apartment, so the
                                // apartment is set before Start. Join blocks the handler until the
                                // dialog closes, so the agent state read below is already updated.
                                browseFolderThread.SetApartmentState(ApartmentState.STA);
                                browseFolderThread.Start();
                                browseFolderThread.Join();
                            }
                            else
                            {
                                // Here the dialog runs on the calling thread, in whatever
                                // apartment that thread has.
                                InvokeFileOrAppSelectorDialogProc(requestType.value, udkTypeValue, actionType);
                            }
                        }
                    }
                }
            }
           

            response.List = new SettingList();
            response.UDKTypeList = new UDKTypeList();

            UDKType respUdkType = new UDKType();
            SettingList udkSettingList = new SettingList();
            respUdkType.UDKSettingsList.Add(udkSettingList);

            FileList udkFileList = new FileList();
            respUdkType.UDKFileList.Add(udkFileList);

            // A file entry is added only when the agent holds a display name or a file ID.
            // Otherwise UDKFileList[0] stays empty.
            if (!string.IsNullOrEmpty(UserDefinedKeyAgent.Instance.UpdatedSelectFileInfo.DisplayName) || !string.IsNullOrEmpty(UserDefinedKeyAgent.Instance.UpdatedSelectFileInfo.FileID))
            {
                FileSetting udkFileSetting = new FileSetting();
                //Set file ID of the selected file
                udkFileSetting.key = UserDefinedKeyAgent.Instance.UpdatedSelectFileInfo.FileID;
                //Set display name of the selected file
                udkFileSetting.value = UserDefinedKeyAgent.Instance.UpdatedSelectFileInfo.DisplayName;

                respUdkType.UDKFileList[0].Items.Add(udkFileSetting);
            }

            // One setting with an empty key and value is always added, so UDKSettingsList[0]
            // always has exactly one item.
            Setting udkSetting = new Setting();
            udkSetting.key = string.Empty;
            udkSetting.value = string.Empty;
            respUdkType.UDKSettingsList[0].Items.Add(udkSetting);

            response.UDKTypeList.Items.Add(respUdkType);

            return new Response() { Type = ResponseType.RESPONSE, Payload = JsonConvert.SerializeObject(response), ErrorCode = 0, ErrorDesc = "Success" };
        }

        /// <summary>
        /// Opens the dialog that matches the request type. On OK, it either resets launch info to
        /// an existing launch file or saves the pick as a one-item UDK type list with key type and
        /// action type. Any other dialog result resets launch info with null.
        /// </summary>
        public static void InvokeFileOrAppSelectorDialogProc(string requestType, string udkTypeValue, string actionType)
        {
            DialogInvoker dialogInvoker = new DialogInvoker();

            DialogResult dlgResult = DialogResult.None;
            // Convert.ToInt32 throws FormatException on non-numeric text. 0 opens the file dialog,
            // and every other number opens the app selector.
            if (Convert.ToInt32( requestType) == 0)//file select
            {
                dlgResult = dialogInvoker.Invoke(DialogType.CommonFileOpen);
            }
            else   //app select
            {
                dlgResult = dialogInvoker.Invoke(DialogType.AppSelector);
            }

            if (dlgResult == DialogResult.OK)
            {
                SelectFileInfo selectedFileInfo = dialogInvoker.GetSelectedFileInfo();

                UDKTypeList udkTypeList = new UDKTypeList();
                UDKType udkType = new UDKType();
                SettingList udkSettingList = new SettingList();
                udkType.UDKSettingsList.Add(udkSettingList);

                Setting udkSetting = new Setting();
                udkSetting.key = KBDManagerContractConstants.Get.UserDefinedKeyType;
                udkSetting.value = udkTypeValue;

                string launchFile = string.Empty;
                // When IsLaunchAppFileExist returns true, the launchFile value it leaves is passed
                // to ResetLaunchFileInfo. The method then returns before UpdateUDKTypeList, so
                // nothing new is saved.
                if (true == UserDefinedKeyAgent.Instance.IsLaunchAppFileExist(udkTypeValue, selectedFileInfo.FilePath, ref launchFile))
                {
                    UserDefinedKeyAgent.Instance.ResetLaunchFileInfo(launchFile);
                    return;
                }

                Setting actionTypeSetting = new Setting();
                actionTypeSetting.key = KBDManagerContractConstants.Get.UserDefinedKeyActionType;
                actionTypeSetting.value = actionType;

                udkType.UDKSettingsList[0].Items.Add(udkSetting);
                udkType.UDKSettingsList[0].Items.Add(actionTypeSetting);
                udkTypeList.Items.Add(udkType);

                // The selected file info goes with the list here, unlike the null passed by
                // SetKBDManagerSettings.
                UserDefinedKeyAgent.Instance.UpdateUDKTypeList(udkTypeList, selectedFileInfo);
            }
            else
            {
                UserDefinedKeyAgent.Instance.ResetLaunchFileInfo(null);
            }
        }
    }
}
