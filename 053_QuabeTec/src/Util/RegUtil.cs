/*
 * Reads, adds and removes values under the current user's Run key, where the value name is the
 * host name and the data is the program path Windows starts at sign-in. IsStartupItemExist catches
 * exceptions and answers false. AddStartupItem and DelStartupItem only guard against blank
 * arguments and a missing key, so other registry exceptions reach their callers.
 */
using System;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;

namespace QuabeTec.Util
{
    class RegUtil
    {
        /// <summary>
        /// 检测startup reg是否已存在
        /// </summary>
        /// <param name="strHostName">要添加的开机启动项，值等于发布widget的Hostname</param>
        /// <returns>返回是true or false</returns>
        public static bool IsStartupItemExist(string strHostName)
        {
            try
            {
                // A null, empty or whitespace host name is reported as absent without touching the
                // registry.
                if (string.IsNullOrWhiteSpace(strHostName))
                {
                    return false;
                }

                using (RegistryKey runKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", false))
                {
                    // A missing Run key also reads as absent.
                    return runKey?.GetValue(strHostName) != null;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Exception while IsStartupItemExist(" + strHostName + "). ErrMsg: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// 添加开机自启动注册表
        /// </summary>
        /// <param name="strHostName">要添加的开机启动项，值等于发布widget的Hostname</param>
        /// <param name="strExePath">要添加的开机启动程序路径</param>
        /// <returns>返回添加是否成功</returns>
        public static bool AddStartupItem(string strHostName, string strExePath)
        {
            LogUtil.Logger.Info("[AddStartupItem] Add register begin.");
            if (string.IsNullOrWhiteSpace(strHostName) || string.IsNullOrWhiteSpace(strExePath))
            {
                LogUtil.Logger.Error("[AddStartupItem] Add Register param is empty.");
                return false;
            }

            // The key is opened for writing, and a missing Run key returns false rather than being
            // created.
            var writekey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            if (null == writekey)
            {
                LogUtil.Logger.Error("[AddStartupItem] Add Register Open reg sub key is null.");
                return false;
            }

            // An existing value with the same name is overwritten, so calling this twice leaves
            // one entry holding the latest path.
            writekey.SetValue(strHostName, strExePath);
            writekey.Close();
            return true;
        }

        /// <summary>
        /// 删除开机自启动注册项
        /// </summary>
        /// <param name="strHostName">要添加的开机启动项，值等于发布widget的Hostname</param>
        /// <returns>返回删除操作是否成功</returns>
        public static bool DelStartupItem(string strHostName)
        {
            LogUtil.Logger.Info("[DelStartupItem] Del register begin.");
            if (string.IsNullOrWhiteSpace(strHostName))
            {
                LogUtil.Logger.Error("Del Register param is empty.");
                return false;
            }

            var writekey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
            if (null == writekey)
            {
                LogUtil.Logger.Error("[DelStartupItem] Del Register Open reg sub key is null.");
                return false;
            }

            // Deleting a value that is already absent is not an error here, so removing a missing
            // item still returns true.
            writekey.DeleteValue(strHostName, false);
            writekey.Close();
            return true;
        }
    }
}
