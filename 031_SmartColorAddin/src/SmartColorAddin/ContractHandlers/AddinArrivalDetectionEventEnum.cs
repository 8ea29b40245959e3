namespace SmartColorAddin.ContractHandlers
{
    /// <summary>
    /// What made the add-in sync the colour state of the monitors.
    /// </summary>
    public enum AddinArrivalDetectionEventEnum
    {
        Arrival = 1,
        Leave = 2,
        ACM = 3,
        PowerEvent = 4,
        Login = 5
    }
}
