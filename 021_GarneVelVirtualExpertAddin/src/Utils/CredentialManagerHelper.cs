/*
 * Thin wrapper over the Windows Credential Manager for generic credentials keyed by an application
 * name. Each method catches every exception, logs it at debug level only, and reports failure as
 * false or null. Callers therefore never get an exception from this class.
 */
using Evritra.VantageService.Utilities.LogUtil;
using Meziantou.Framework.Win32;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace GarneVel.VirtualExpertAddin.Utils
{
    public static class CredentialManagerHelper
    {
        /// <summary>
        /// Generic credential in Windows, persisted for the local machine.
        /// </summary>
        public static bool Write(string appName, string username, string secret)
        {
            try
            {
                // Writing again under the same appName replaces the earlier user name and secret.
                CredentialManager.WriteCredential(
                    applicationName: appName,
                    userName: username,
                    secret: secret,
                    persistence: CredentialPersistence.LocalMachine);
            }
            catch (Exception ex)
            {
                Logger.Debug("Failed to write in credential manager. " + ex.Message);
                return false;
            }
            return true;
        }

        public static string? Read(string appName)
        {
            try
            {
                Credential? cred = CredentialManager.ReadCredential(appName);
                // A missing credential and a failed read both return null, so callers cannot tell
                // the two apart.
                return cred?.Password;
            }
            catch (Exception ex)
            {
                Logger.Debug("Failed to read from credential manager. " + ex.Message);
                return null;
            }
        }

        public static bool Delete(string appName)
        {
            try
            {
                CredentialManager.DeleteCredential(applicationName: appName);
            } catch (Exception ex)
            {
                Logger.Debug("Failed to delete from credential manager. " + ex.Message);
                return false;
            }
            return true;
        }
    }
}
