using McAfeeSdkApi;
using SecurityCenter;
using SecurityCenter.Services.SecurityCenterProducts;
using Xunit;

namespace Tests.SecurityCenter
{
    // The McAfee match that decides whether the McAfee status is asked for.
    public class McAfeeUtilitiesTests
    {
        private class Product : IWscProduct
        {
            public string Name, Path;
            public HRESULT get_ProductName(out string pVal) { pVal = Name; return HRESULT.S_OK; }
            public HRESULT get_ProductState(out WSC_SECURITY_PRODUCT_STATE pVal) { pVal = WSC_SECURITY_PRODUCT_STATE.WSC_SECURITY_PRODUCT_STATE_ON; return HRESULT.S_OK; }
            public HRESULT get_SignatureStatus(out WSC_SECURITY_SIGNATURE_STATUS pVal) { pVal = WSC_SECURITY_SIGNATURE_STATUS.WSC_SECURITY_PRODUCT_UP_TO_DATE; return HRESULT.S_OK; }
            public HRESULT get_RemediationPath(out string pVal) { pVal = Path; return Path == null ? HRESULT.E_FAIL : HRESULT.S_OK; }
            public HRESULT get_ProductStateTimestamp(out string pVal) { pVal = null; return HRESULT.E_FAIL; }
        }

        private static bool IsMcAfee(string name, string path) =>
            new McAfeeUtilities(null).IsMcAfeeProduct(new AntiVirusInfo(new Product { Name = name, Path = path }));

        [Fact]
        public void MatchesByRemediationPathOrNameCaseSensitively()
        {
            Assert.True(IsMcAfee("Total Protection", @"C:\Program Files\McAfee\x.exe"));
            Assert.True(IsMcAfee("Other", @"C:\mcupdate.exe"));
            Assert.False(IsMcAfee("mcafee", @"C:\av.exe"));
        }

        [Fact]
        public void MissingRemediationPathStillMatchesByName()
        {
            Assert.True(IsMcAfee("McAfee LiveSafe", null));
        }
    }
}
