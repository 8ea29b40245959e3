/*
 * Decides whether a Security Center product entry belongs to the vendor by substring checks on its
 * remediation path and product name. Any exception in the check gives false.
 */
using System;
using System.Linq;

using Evritra.VantageService.Utilities;
using SecurityCenter.Utilities;

namespace SecurityCenter.Services.SecurityCenterProducts
{
    public class McAfeeUtilities
    {
        private IAddinCloudSettings cloudSettings;

        public McAfeeUtilities(IAddinCloudSettings cloudSettings)
        {
            this.cloudSettings = cloudSettings;
        }

        /// <summary>
        /// A null item returns false without logging.
        /// </summary>
        public bool IsMcAfeeProduct(WscProductInfo item)
        {
            bool isMcafeeProduct = false;

            try
            {
                // A null path is skipped; Contains throws on a null name. The catch turns that into
                // false and logs it.
                if (item != null)
                {
                    // Contains here is ordinal and case-sensitive. A path containing mcupdate
                    // matches, but a name spelled in lowercase does not. The name is checked only
                    // when the path test fails.
                    isMcafeeProduct = (item.RemediationPath != null && (item.RemediationPath.Contains("McAfee") || item.RemediationPath.Contains("mcupdate"))) || item.ProductName.Contains("McAfee");
                }

            }
            catch (Exception ex)
            {
                LogUtil.Logger.Log(LogUtil.Logger.Level.Error, "IsMcAfeeProduct exception: " + ex.Message);
            }
            return isMcafeeProduct;
        }
    }
}
