using Evritra.VantageService.Utilities.SerializeUtil;

namespace ThinkKBDAddin.PayloadTypes
{
    /// <summary>
    /// The payload of the set commands: "0" or "1" in ErrorCode, and whether a restart is needed.
    /// </summary>
    public class CommonResponse : Serialization<CommonResponse>
    {
        public string ErrorCode { get; set; }

        public bool RebootRequired { get; set; }

        public string Result { get; set; }
    }
}
