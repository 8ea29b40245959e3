namespace Evritra.VantageService.Utilities.Contract
{
    /// <summary>
    /// The kind of a response.
    /// </summary>
    public enum ResponseType
    {
        None,
    }
}
