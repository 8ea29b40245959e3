namespace GarneVel.CoreAddin.CustomEvents.BleAdsChangeEvent.FSM
{
    public enum PowerStateTriggers
    {
        Charge,
        Drain,
        LowPower
    }
}
