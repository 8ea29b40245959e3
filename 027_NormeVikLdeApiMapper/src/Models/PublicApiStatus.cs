namespace NormeVik.LdeApi.Mapper.Models
{
    /// <summary>
    /// The start and end marks a public mapper call writes to the log.
    /// </summary>
    public enum PublicApiStatus
    {
        Start,
        End
    }
}
