namespace DraneVo.InjectionObject.Components
{
    /// <summary>
    /// This records how the host was started.
    /// </summary>
    public enum LaunchType
    {
        Launch,  // when navigating to an agent addin adl-protocol url
        Protocol, // when evritra-vantage url is captured and navigated.
        Toast
    }
}
