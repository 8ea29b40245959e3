namespace Evritra.Modern.Contracts.Power
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetCapability { get; private set; }
        public string CommandNameGetAllPowerSettings { get; private set; }
        public string CommandNameGetItsMode { get; private set; }
        public string CommandNameGetItsModeOnSystemChange { get; private set; }
        public string CommandNameSetItsMode { get; private set; }
        public string CommandNameSetItsAutoTransition { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    _contractConstants.ContractName = "SystemManagement.Power";
                    _contractConstants.CommandNameGetCapability = "Get-Capability";
                    _contractConstants.CommandNameGetAllPowerSettings = "Get-AllPowerSettings";
                    _contractConstants.CommandNameGetItsMode = "Get-ITSMode";
                    _contractConstants.CommandNameGetItsModeOnSystemChange = "Get-ITSModeOnSystemChange";
                    _contractConstants.CommandNameSetItsMode = "Set-ITSMode";
                    _contractConstants.CommandNameSetItsAutoTransition = "Set-ITSAutoTransition";
                }

                return _contractConstants;
            }
        }
    }
}
