namespace ThinkKBDAddin.PayloadTypes.QuickClean
{
    /// <summary>
    /// Contract and command names of Quick Clean, the timed keyboard lock for cleaning.
    /// </summary>
    public class QuickCleanConstants
    {
        private static QuickCleanConstants _constants = null;

        public string ContractName { get; private set; }
        public string CommandName_GetLockState { get; private set; }
        public string CommandName_GetTimeRemaining { get; private set; }
        public string CommandName_SetLockTime { get; private set; }
        public string CommandName_GetIsSupport { get; private set; }

        public static QuickCleanConstants Get
        {
            get
            {
                if (_constants == null)
                {
                    _constants = new QuickCleanConstants
                    {
                        ContractName = "SystemManagement.QuickClean",
                        CommandName_GetLockState = "Get-LockState",
                        CommandName_GetTimeRemaining = "Get-TimeRemaining",
                        CommandName_SetLockTime = "Set-LockTime",
                        CommandName_GetIsSupport = "Get-IsSupport",
                    };
                }
                return _constants;
            }
        }
    }
}
