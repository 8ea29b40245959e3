namespace GenericMessagingAddin.Utilities
{
    using System;
    using System.IO;
    using GenericMessagingAddin.Shared;
    using Evritra.VantageService.Utilities;
    using Evritra.VantageService.Utilities.Addin;

    public class MessagingPluginDetector
    {
        private const string MessagingPluginDll = "\\Evritra\\ImController\\Plugins\\GenericMessagingPlugin\\x86\\GenericMessagingPlugin.dll";

        /// <summary>
        /// Checks only that the plugin file exists, at a fixed x86 path under ProgramData.
        /// </summary>
        public static bool IsMessagingPluginInstalled()
        {
            return File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + MessagingPluginDll);
        }

        /// <summary>
        /// Returns true when the plugin should run the daily schedule. Without the plugin it
        /// returns false. With the plugin, an unmatched filter, a "GMP" hypothesis or any error
        /// returns true. Only a matched filter with any other hypothesis returns false.
        /// </summary>
        public static bool NeedGMPHandleScheduleTask()
        {
            if (!IsMessagingPluginInstalled())
            {
                return false;
            }

            bool result = true;
            try
            {
                // verify the filter matches.
                // if filter does not match, allow the old promotion controller to handle schedule task.
                var filter = GetSupportedGMPFilter();
                // An empty filter is passed as it stands, and how it evaluates decides the
                // outcome.
                if (!DeviceFilterHelper.CalcFilter<bool>(filter))
                {
                    return result;
                }

                // filter matches, and 
                // this is a hypothesis to define whether GMP or Generic Messaging Addin to response the schedule task.
                // For most devices, this hypothesis value should be set to GMP.
                // For some devices (such as SLR devices), this hypothesis should be set to GMA (to invoke SLRecs logic).
                string hypothesis = DeviceFilterHelper.GetHypothesisGroup("MessagingDailySchedulerHandler");
                // The comparison is case-sensitive, so "gmp" falls through to false.
                if (!string.IsNullOrEmpty(hypothesis) && hypothesis.Equals("GMP"))
                {
                    return result;
                }

                result = false;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("calc controller error: " + ex.Message);
            }

            // default: return true to let GMP do the daily-schedule tasks.
            return result;
        }

        /// <summary>
        /// Obtain the GMP filter from the AddinManifest.
        /// </summary>
        private static string GetSupportedGMPFilter()
        {
            // Returns an empty string when settings cannot be loaded, the key is blank, or an
            // error occurs.
            try
            {
                if (AddinEnvironment.CloudSettings == null)
                {
                    AddinEnvironment.Setup("GenericMessagingAddin");
                }

                if (AddinEnvironment.CloudSettings != null)
                {
                    var filter = AddinEnvironment.CloudSettings["Migration.SupportedGMPFilter"];
                    if (!string.IsNullOrWhiteSpace(filter))
                    {
                        return filter;
                    }
                }
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetSetting MinGenericMessagingAddinVersion In AddinManifest failed. exception: " + ex.Message);
            }

            return string.Empty;
        }
    }
}
