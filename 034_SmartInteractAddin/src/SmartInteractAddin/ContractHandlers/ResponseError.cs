namespace SmartInteractAddin.ContractHandlers
{
    /// <summary>
    /// Error codes that the responders put in Response.ErrorCode (404 as the add-in's dispatcher uses for an
    /// unknown command).
    /// </summary>
    public enum ResponseError
    {
        Succeed = 0,
        CommandNotSupported = 404
    }
}
