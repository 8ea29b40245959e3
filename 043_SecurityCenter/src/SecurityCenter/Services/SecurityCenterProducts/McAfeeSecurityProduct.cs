/*
 * Wraps IWscProduct entries from Windows Security Center into plain objects. WscProductInfo reads
 * the name, state and remediation path, and copies each one only when its getter returns S_OK. A
 * failed getter leaves that property at its default. AntiVirusInfo adds signature freshness and
 * the state timestamp in the same way, FirewallInfo adds nothing, and WscProductModel groups the
 * two lists.
 */
using System;
using System.Collections.Generic;
using McAfeeSdkApi;

namespace SecurityCenter.Services.SecurityCenterProducts
{
    public class WscProductModel
    {
        public IEnumerable<AntiVirusInfo> AntiVirus { get; set; }
        public IEnumerable<FirewallInfo> Firewall { get; set; }
    }

    public class WscProductInfo
    {
        public string ProductName { get; set; }
        public WSC_SECURITY_PRODUCT_STATE ProductState { get; set; }
        public string RemediationPath { get; set; }

        public WscProductInfo(IWscProduct wscProduct)
        {
            // These preset strings are replaced by the out arguments, so their initial contents
            // never reach the properties.
            string productName = new String((char)0, 260);
            string remediationPath = new String((char)0, 260);
            WSC_SECURITY_PRODUCT_STATE productState = WSC_SECURITY_PRODUCT_STATE.WSC_SECURITY_PRODUCT_STATE_ON;
            
            if (wscProduct.get_ProductName(out productName) == HRESULT.S_OK)
            {
                ProductName = productName;
            }

            if (wscProduct.get_ProductState(out productState) == HRESULT.S_OK)
            {
                ProductState = productState;
            }

            if (wscProduct.get_RemediationPath(out remediationPath) == HRESULT.S_OK)
            {
                RemediationPath = remediationPath;
            }
        }
    }

    public class AntiVirusInfo : WscProductInfo
    {
        public bool IsUpToDate { get; set; }
        public string ProductStateTimestamp { get; set; }

        public AntiVirusInfo(IWscProduct wscProduct) : base(wscProduct)
        {
            HRESULT hr;

            string timestamp = new String((char)0, 260);

            WSC_SECURITY_SIGNATURE_STATUS avSignatureStatus;

            hr = wscProduct.get_SignatureStatus(out avSignatureStatus);
            if (hr == HRESULT.S_OK)
            {                
                // True only for the up-to-date signature status; if the getter fails, IsUpToDate
                // stays false.
                IsUpToDate = avSignatureStatus == WSC_SECURITY_SIGNATURE_STATUS.WSC_SECURITY_PRODUCT_UP_TO_DATE;
            }

            hr = wscProduct.get_ProductStateTimestamp(out timestamp);
            if (hr == HRESULT.S_OK)
            {
                ProductStateTimestamp = timestamp;
            }
        }
    }


    public class FirewallInfo: WscProductInfo
    {
        public FirewallInfo(IWscProduct wscProduct): base(wscProduct)
        {
        }
    }
}
