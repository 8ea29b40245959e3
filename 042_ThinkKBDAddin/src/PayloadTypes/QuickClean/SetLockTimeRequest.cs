namespace ThinkKBDAddin.PayloadTypes.QuickClean
{
    public class SetLockTimeRequest
    {
        /// <summary>How long the keyboard stays locked, in seconds; 0 ends the lock.</summary>
        public int LockTime { get; set; }
    }
}
