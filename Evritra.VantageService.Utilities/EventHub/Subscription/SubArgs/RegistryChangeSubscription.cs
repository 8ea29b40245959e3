namespace Evritra.VantageService.Utilities.EventHub.Subscription.SubArgs
{
    /// <summary>
    /// One watched registry key, by the name its add-in knows it by.
    /// </summary>
    public class RegistryChangeSubscription
    {
        public string FriendlyName { get; set; }
    }
}
