namespace RenveVel.PayloadTypes
{
    /// <summary>
    /// The answer of Get-SecurityToken: the encrypted token and the URL it is meant for.
    /// </summary>
    public class TokenValue<TToken, TUrl>
    {
        public TokenValue(TToken token, TUrl targetUrl)
        {
            Token = token;
            TargetUrl = targetUrl;
        }

        public TToken Token { get; set; }

        public TUrl TargetUrl { get; set; }
    }
}
