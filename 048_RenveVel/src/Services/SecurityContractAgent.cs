using System;
using System.Text;
using Evritra.VantageService.Utilities;
using GetConfig;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto.Engines;
using RenveVel.PayloadTypes;
using RenveVel.Utilities;

namespace RenveVel.Services
{
    /// <summary>
    /// The Vantage.Security contract: the e-commerce config from the online config service and the
    /// token encrypted with its public key.
    /// </summary>
    public class SecurityContractAgent
    {
        /// <summary>
        /// The e-commerce config of this device, or null when the service gave none.
        /// </summary>
        public ECommerceConfig GetECommerceConfig()
        {
            try
            {
                JObject deviceInfo = DeviceInfoUtil.GetDeviceInfo();
                ConfigOptions configOptions = new ConfigOptions()
                {
                    Name = "RenveVel",
                    Version = typeof(SecurityContractAgent).Assembly?.GetName()?.Version?.ToString(),
                    Category = "Addin",
                    DeviceId = deviceInfo["d_id"]?.ToString() ?? string.Empty,
                    Geo = deviceInfo["d_geo"]?.ToString() ?? string.Empty,
                    Locale = deviceInfo["d_lang"]?.ToString() ?? string.Empty,
                    ExpiredMinutes = 0,
                    RateNumerator = 1,
                    RateDenominator = 1
                };
                string json = new OnlineConfiger(ConfigAgent.GetServerUrl() + "/v1/config/ecommerce/default/", configOptions).GetConfig();
                return string.IsNullOrEmpty(json) ? null : JsonConvert.DeserializeObject<ECommerceConfig>(json);
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error("GetECommerceConfig got exception: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The token, route and time encrypted (RSA, PKCS#1 v1.5) with the config's public key, in
        /// base64; empty when the key is refused.
        /// </summary>
        public string GetSecurityToken(ECommerceConfig config, string unixTime)
        {
            string plain = JsonConvert.SerializeObject(new { token = config.Token, route = config.Route, time = unixTime });
            return new BCEngine(new RsaEngine(), Encoding.UTF8).Encrypt(plain, config.Key);
        }
    }
}
