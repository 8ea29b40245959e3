/*
 * Request whose filter is a 16-bit public field; Json.NET serializes the field like a property.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;
using System;

namespace SecurityCenterContract.DataTypes.GetSecurityInformation
{
    public sealed class SecurityInformationRequest : Serialization<SecurityInformationRequest>
    {
        [JsonProperty("filter")]
        public UInt16 Filter;
    }
}
