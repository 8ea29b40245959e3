/*
 * Keeps widget state in the current user's add-in settings and a machine-wide JSON set of user
 * names that enabled launch at startup. Status is stored as the enum member name and mapped back
 * on read. Most public methods log exceptions and return false, None or null, while
 * ClearAllCurrentUserSettings lets them through. Enabling and disabling startup read the machine
 * set, add or remove the current user name and write the whole set back; disabling also prunes
 * names that are no longer local accounts and calls TriggerUnregister once nobody is left.
 */
using Evritra.VantageService.Utilities.Addin;
using Evritra.VantageService.Utilities.Impersonate;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Principal;
using WidgetShared.LocalEnum;

namespace WidgetShared.Utilities
{
    public class LocalSettingsManager : ILocalSettingsManager
    {
        public bool SetStatus(WidgetStatus status)
        {
            try
            {
                // The member name is stored, e.g. OnButHidden is written as "OnButHidden", so
                // GetStatus's case labels must keep matching the enum names.
                var result = WriteCurrentUser(AddinConstant.WidgetHostStatuskey, status.ToString());

                LogUtil.Logger.Info("Set status, " + status.ToString() + ", result: " + result);
                return result;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("set widget status [" + status.ToString() + "] error: " + e.Message);
            }

            return false;
        }

        public WidgetStatus GetStatus()
        {
            try
            {
                var strVal = ReadCurrentUser(AddinConstant.WidgetHostStatuskey);
                // Covers both a missing value and the null that ReadCurrentUser returns after a
                // read exception.
                if(string.IsNullOrEmpty(strVal))
                {
                    return WidgetStatus.None;
                }

                // Exact, case-sensitive match: "on" or any unknown text falls through to None.
                switch(strVal)
                {
                    case "Off":
                        return WidgetStatus.Off;

                    case "On":
                        return WidgetStatus.On;

                    case "OnButHidden":
                        return WidgetStatus.OnButHidden;

                    default:
                        return WidgetStatus.None;
                }
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("get widget status error: " + e.Message);
            }

            return WidgetStatus.None;
        }

        public bool IsWidgetEnabled()
        {
            try
            {
                var strVal = ReadCurrentUser(AddinConstant.WidgetHostStatuskey);
                // Unlike GetStatus, Enum.TryParse also accepts numeric text: a stored "2" parses
                // to On (None=0, Off=1, On=2, OnButHidden=3) and returns true here, while
                // GetStatus returns None for it.
                if(!string.IsNullOrEmpty(strVal) && Enum.TryParse(strVal, out WidgetStatus lastStatus))
                {
                    if(lastStatus == WidgetStatus.On || lastStatus == WidgetStatus.OnButHidden)
                    {
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("Judge if Need Launch Widgetd By LastStatus failed error: " + ex.Message);
            }

            return false;
        }

        public bool RecordEntry(string entry)
        {
            try
            {
                var result = WriteCurrentUser(AddinConstant.WidgetCurrentEntry, entry);

                LogUtil.Logger.Info("record entry, " + entry + ", result: " + result);
                return result;
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("record entry [" + entry + "] error: " + e.Message);
            }

            return false;
        }

        public bool WriteCurrentUser(string key, string value)
        {
            try
            {
                // Pass-through to the per-user store; any exception is logged with the key and
                // value and turned into false.
                return AddinSetting.CurrentUser.Write(key, value);
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Exception while WriteCurrentUser(" + key + ", " + value + "). ErrMsg:" + e.Message);
            }

            return false;
        }

        public string ReadCurrentUser(string key)
        {
            try
            {
                return AddinSetting.CurrentUser.Read(key);
            }
            catch(Exception e)
            {
                LogUtil.Logger.Error("Exception while ReadCurrentUser(" + key + ". ErrMsg:" + e.Message);
            }

            // Null here means the read threw, which callers cannot tell apart from an absent key.
            return null;
        }

        public void EnableWidgetAtStartup()
        {
            try
            {
                // The per-user flag is written first, and its return value is not checked before
                // the machine set is updated.
                AddinSetting.CurrentUser.Write(AddinConstant.StartUpKey, "Enable");
                LogUtil.Logger.Info("record StartUpKey Enable");

                var enableStartUpUsers = GetEnableStartUpUsers();
                var currentUser = GetCurrentUserName();
                // The set is a HashSet, so enabling twice for the same user keeps a single entry.
                enableStartUpUsers.Users.Add(currentUser);
                // Rewrites the entire machine-wide set as JSON, e.g. {"users":["user"]}.
                AddinSetting.LocalMachine.Write(AddinConstant.StartUpUsersKey, enableStartUpUsers.ToJson());

                LogUtil.Logger.Info("StartUp users add current user " + currentUser);
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("EnableWidgetAtStartup error: " + ex.Message);
            }
        }

        public void DisableWidgetAtStartup()
        {
            try
            {
                // Removes the per-user flag before touching the machine-wide set.
                AddinSetting.CurrentUser.Delete(AddinConstant.StartUpKey);
                LogUtil.Logger.Info("StartUp disable");

                var enableStartUpUsers = GetEnableStartUpUsers();
                var currentUser = GetCurrentUserName();
                enableStartUpUsers.Users.Remove(currentUser);
                AddinSetting.LocalMachine.Write(AddinConstant.StartUpUsersKey, enableStartUpUsers.ToJson());

                LogUtil.Logger.Info("StartUp users remove current user " + currentUser);

                // If the current user was the last name, unregistering happens here and the
                // account pruning below is skipped.
                if(enableStartUpUsers.Users.Count == 0)
                {
                    LogUtil.Logger.Info("StartUp users have no user, and unregister event");
                    TriggerRegisterSpecificEventHelper.TriggerUnregister();
                    return;
                }

                // Drops names that NetUserEnum no longer reports; if enumeration failed the list
                // is empty and every remaining name is removed.
                var allUsers = GetAllUsersOfSystem();
                enableStartUpUsers.Users.RemoveWhere(item => !allUsers.Contains(item));
                AddinSetting.LocalMachine.Write(AddinConstant.StartUpUsersKey, enableStartUpUsers.ToJson());

                LogUtil.Logger.Info("StartUp users remove unexist user");

                if(enableStartUpUsers.Users.Count == 0)
                {
                    LogUtil.Logger.Info("StartUp users have no user, and unregister event");
                    TriggerRegisterSpecificEventHelper.TriggerUnregister();
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("DisableWidgetAtStartup error: " + ex.Message);
            }
        }

        public void ClearAllCurrentUserSettings()
        {
            // No try/catch here, so exceptions from reading or deleting reach the caller.
            var allSettings = AddinSetting.CurrentUser.AllSettings;
            if(allSettings == null)
            {
                return;
            }

            foreach(string key in allSettings.Keys)
            {
                AddinSetting.CurrentUser.Delete(key);
            }
        }

        /// <summary>
        /// Returns an empty set when the machine value is missing or empty or yields no object or
        /// no Users, so callers can Add or Remove without null checks.
        /// </summary>
        private EnableStartUpUsers GetEnableStartUpUsers()
        {
            var data = AddinSetting.LocalMachine.Read(AddinConstant.StartUpUsersKey);
            if(string.IsNullOrEmpty(data))
            {
                return new EnableStartUpUsers();
            }

            var obj = Serialization<EnableStartUpUsers>.FromJson(data);
            if(obj == null || obj.Users == null)
            {
                return new EnableStartUpUsers();
            }

            return obj;
        }

        /// <summary>
        /// Machine-wide payload {"users":[...]}; the constructor starts with an empty set so a
        /// fresh instance serializes as an empty list.
        /// </summary>
        private class EnableStartUpUsers: Serialization<EnableStartUpUsers>
        {
            [JsonProperty("users")]
            public HashSet<string> Users { get; set; }

            public EnableStartUpUsers()
            {
                Users = new HashSet<string>();
            }
        }

        /// <summary>
        /// Lists local accounts with Win32 NetUserEnum: a null server means the local computer,
        /// level 0 returns names only, filter 2 selects normal accounts, and -1 asks for all
        /// entries in one buffer. The return code is not checked; only entriesRead decides whether
        /// anything is copied.
        /// </summary>
        private List<string> GetAllUsersOfSystem()
        {
            var allUsers = new List<string>();

            try
            {
                NativeMethod.NetUserEnum(null, 0, 2, out var bufPtr, -1, out var entriesRead, out var totalData, out var resumeHandle);

                if(entriesRead > 0)
                {
                    var userInfos = new NativeMethod.USER_INFO_0[entriesRead];
                    var offset = bufPtr;
                    // Each USER_INFO_0 is copied out and the pointer is advanced by its marshaled
                    // size to reach the next one.
                    for(var i = 0; i < entriesRead; i++)
                    {
                        userInfos[i] = (NativeMethod.USER_INFO_0)Marshal.PtrToStructure(offset, typeof(NativeMethod.USER_INFO_0));
                        offset = IntPtr.Add(offset, Marshal.SizeOf(typeof(NativeMethod.USER_INFO_0)));
                        allUsers.Add(userInfos[i].UserName);
                    }

                    NativeMethod.NetApiBufferFree(bufPtr);
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error("GetAllUsersOfSystem error: " + ex.Message);
            }

            return allUsers;
        }

        private string GetCurrentUserName()
        {
            try
            {
                using(new ImpersonateHelper())
                {
                    using(var identity = WindowsIdentity.GetCurrent())
                    {
                        var username = identity.Name;
                        return username.Substring(username.LastIndexOf('\\') + 1);
                    }
                }
            }
            catch(Exception ex)
            {
                LogUtil.Logger.Error(ex.Message);
                // On failure the literal "UNKNOWN" is what Enable and Disable add to or remove
                // from the machine set.
                return "UNKNOWN";
            }
        }
    }
}
