namespace ThinkKBDAddin.PayloadTypes
{
    /// <summary>
    /// The calling apps the VOIP hotkey can serve.
    /// </summary>
    public enum Apps
    {
        Skype,
        Microsoft_Teams
    }
}
