namespace GarneVel.IpcStructures
{
    /// <summary>
    /// A target's reply to one UdcClient request.
    /// </summary>
    public class UdcResponseIpcMessage
    {
        public string MessageId { get; set; }

        public int ErrorCode { get; set; }

        public string ErrorMessage { get; set; }

        public string Data { get; set; }
    }
}
