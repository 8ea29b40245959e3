
namespace HeartbeatMetrics.Model.Power
{
    public class ContractConstants
    {
        private static ContractConstants _contractConstants = null;
        public string ContractName { get; private set; }
        public string CommandNameGetCapability { get; private set; }
        public string CommandNameGetITSMode { get; private set; }

        public static ContractConstants Get
        {
            get
            {
                if (_contractConstants == null)
                {
                    _contractConstants = new ContractConstants();
                    {
                        _contractConstants.ContractName = "SystemManagement.Power";
                        _contractConstants.CommandNameGetCapability = "Get-Capability";
                        _contractConstants.CommandNameGetITSMode = "Get-ITSMode";
                    }
                }

                return _contractConstants;
            }
        }
    }
}
