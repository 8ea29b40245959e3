namespace Telrevex.ConnectionSettings
{
    /// <summary>
    /// What the proxy login dialog returns.
    /// </summary>
    public class LoginInfo
    {
        public bool UserCanceled { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool SavePassword { get; set; }
    }
}
