namespace Telrevex.UNCObject
{
    /// <summary>
    /// The answer of a connector action: whether it succeeded, and the error text when it did not.
    /// </summary>
    public class GeneralStatus
    {
        public bool IsSuccess { get; set; }
        public string Message { get; set; }

        public override string ToString()
        {
            return IsSuccess ? "Success" : "Failed: " + Message;
        }
    }
}
