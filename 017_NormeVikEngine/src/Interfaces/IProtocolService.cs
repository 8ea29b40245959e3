/*
 * Declares one method that returns a schedule scan protocol string.
 */
namespace NormeVik.Engine.Interfaces
{
    public interface IProtocolService
    {
        string ScheduleScanProtocol();
    }
}
