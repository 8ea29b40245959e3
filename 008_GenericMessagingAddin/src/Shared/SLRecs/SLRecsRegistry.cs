using System;
using Evritra.VantageService.Utilities;
using Microsoft.Win32;

namespace GenericMessagingAddin.Shared.SLRecs
{
    /// <summary>
    /// Keeps in the user's registry which page of the two-page SLRecs pop-up is to be shown
    /// (empty for the first page), so a window opened again resumes where the user was.
    /// </summary>
    public class SLRecsRegistry
    {
        private const string KeyPath = @"Software\Evritra\VantageService\AddinData\GenericMessagingAddin\SLRecs";
        private const string PageToLoadValue = "PageToLoad";

        private static readonly Lazy<SLRecsRegistry> Instance = new Lazy<SLRecsRegistry>(() => new SLRecsRegistry());

        private SLRecsRegistry()
        {
        }

        public static SLRecsRegistry GetInstance()
        {
            return Instance.Value;
        }

        public bool SetPageToLoad(string pageName)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
                {
                    key.SetValue(PageToLoadValue, pageName ?? string.Empty);
                }
                return true;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"SLRecsRegistry: cannot set page to load. ErrMsg:{ex.Message}");
                return false;
            }
        }

        public string GetPageToLoad()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
                {
                    return key?.GetValue(PageToLoadValue) as string ?? string.Empty;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"SLRecsRegistry: cannot read page to load. ErrMsg:{ex.Message}");
                return string.Empty;
            }
        }
    }
}
