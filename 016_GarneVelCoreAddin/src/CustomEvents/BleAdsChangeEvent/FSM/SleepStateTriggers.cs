namespace GarneVel.CoreAddin.CustomEvents.BleAdsChangeEvent.FSM
{
    public enum SleepStateTriggers
    {
        Sleep,
        Resume
    }
}
