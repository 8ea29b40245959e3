namespace Rendavan.UpdateHistory
{
    /// <summary>
    /// One entry of the update history: the update and the status it last reached.
    /// </summary>
    public class DetailedUpdateHistory
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string Status { get; set; }
        public string ErrorCode { get; set; }
        public string Date { get; set; }
    }
}
