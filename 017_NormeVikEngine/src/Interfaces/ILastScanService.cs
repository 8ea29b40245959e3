/*
 * Declares one method that returns the last scan date as a string.
 */
namespace NormeVik.Engine.Interfaces
{
    public interface ILastScanService
    {
        string GetLastScanDate();
    }
}
