namespace NormeVik.Core.Models
{
    /// <summary>
    /// Estimated duration of a scan, as the engine computed it.
    /// </summary>
    public class EstimatedTimeModel
    {
        public int Hours { get; set; }

        public int Minutes { get; set; }

        public int Seconds { get; set; }

        public int TotalMilliseconds { get; set; }
    }
}
