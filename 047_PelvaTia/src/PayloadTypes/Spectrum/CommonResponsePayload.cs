/*
 * Reply type carrying only an error code string; its XML attributes name the root element
 * CommonResponse and the child element ErrorCode.
 */
using Evritra.VantageService.Utilities.SerializeUtil;
using System.Xml.Serialization;
using Evritra.VantageService.Utilities.LogUtil;

namespace PelvaTia.PayloadTypes.Spectrum
{
    [XmlRoot(ElementName = "CommonResponse", Namespace = null)]
    public sealed class CommonResponsePayload : Serialization<CommonResponsePayload>
    {
        [XmlElement(ElementName = "ErrorCode")]
        public string ErrorCode { get; set; }
    }
}
