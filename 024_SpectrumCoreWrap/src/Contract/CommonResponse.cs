namespace Spectrum.Contract
{
    /// <summary>
    /// Answer to a set: "0" when the engine took every setting, else the first error code it gave.
    /// </summary>
    public class CommonResponse
    {
        public string ErrorCode { get; set; }
    }
}
