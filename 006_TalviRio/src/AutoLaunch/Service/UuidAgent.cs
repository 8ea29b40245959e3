/*
 * Keeps one per-user identifier in a static field backed by an add-in user setting. The first read
 * loads the stored value. If nothing is stored, it creates a 32-character hex GUID with no hyphens
 * and saves it. Setting the property overwrites both the cached value and the stored one.
 */
using Evritra.VantageService.Utilities.Addin;
using System;

namespace TalviRio.AutoLaunch.Service
{
    public class UuidAgent
    {
        private const string UuidAddSetting = "Uuid";
        private static string _uuid = string.Empty;

        public static string Uuid
        {
            get
            {
                if (string.IsNullOrEmpty(_uuid))
                {
                    _uuid = GetUuid();
                    if (string.IsNullOrEmpty(_uuid))
                    {
                        _uuid = Guid.NewGuid().ToString("N");
                        SaveUuid(_uuid);
                    }
                }

                return _uuid;
            }

            set
            {
                _uuid = value;
                SaveUuid(_uuid);
            }
        }

        private static void SaveUuid(string uuid)
        {
            AddinSetting.CurrentUser.Write(UuidAddSetting, uuid);
        }

        private static string GetUuid()
        {
            return AddinSetting.CurrentUser.Read(UuidAddSetting);
        }
    }
}
