using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using McAfeeSdkApi;

namespace SecurityCenter.Services.SecurityCenterProducts
{
    /// <summary>
    /// Reads the antivirus and firewall products registered with Windows Security Center. A
    /// failing list call throws, so the caller can report Security Center as failed.
    /// </summary>
    class WscAgent
    {
        public WscProductModel GetWscProducts()
        {
            return new WscProductModel
            {
                AntiVirus = GetProducts(WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_ANTIVIRUS).Select(p => new AntiVirusInfo(p)).ToList(),
                Firewall = GetProducts(WSC_SECURITY_PROVIDER.WSC_SECURITY_PROVIDER_FIREWALL).Select(p => new FirewallInfo(p)).ToList()
            };
        }

        private static List<IWscProduct> GetProducts(WSC_SECURITY_PROVIDER provider)
        {
            IWSCProductList productList = (IWSCProductList)new WSCProductList();
            HRESULT hr = productList.Initialize(provider);
            if (hr != HRESULT.S_OK)
            {
                throw new COMException($"IWSCProductList.Initialize({provider}) failed", (int)hr);
            }

            hr = productList.get_Count(out int count);
            if (hr != HRESULT.S_OK)
            {
                throw new COMException($"IWSCProductList.get_Count({provider}) failed", (int)hr);
            }

            List<IWscProduct> products = new List<IWscProduct>();
            for (uint i = 0; i < count; i++)
            {
                if (productList.get_Item(i, out IWscProduct product) == HRESULT.S_OK && product != null)
                {
                    products.Add(product);
                }
            }
            return products;
        }
    }
}
