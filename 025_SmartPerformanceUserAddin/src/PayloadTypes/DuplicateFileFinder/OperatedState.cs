/*
 * String states marking a file as untouched, moved or deleted.
 */
namespace SmartPerformanceUserAddin.PayloadTypes.DuplicateFileFinder
{
    public static class OperatedState
    {
        public const string None = "none";
        public const string Moved = "moved";
        public const string Deleted = "deleted";
    }
}
