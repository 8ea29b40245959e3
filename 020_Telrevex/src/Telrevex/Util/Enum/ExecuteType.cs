namespace Telrevex.Util.Enum
{
    public enum ExecuteType
    {
        Scheduler,
        Dock,
        Cmd,        
        Manual
    }
}
