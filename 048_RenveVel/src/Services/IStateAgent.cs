namespace RenveVel.Services
{
    /// <summary>
    /// Every state the Wi-Fi security feature depends on, with its change events.
    /// </summary>
    public interface IStateAgent : IUserPreferenceAgent, IEnabledAgent, IPolicyAgent, ILocationServiceStateAgent, ISwitchStatusAgent
    {
    }
}
