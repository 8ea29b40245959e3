/*
 * Contract and command name strings that RequestDispatcher uses as lookup keys, so they must match
 * what clients send exactly, including case.
 */
namespace SmartColorAddin
{
    public class ContractConstants
    {
        /// <summary>
        /// Contract whose commands RequestDispatcher maps to SmartColorResponder handlers.
        /// </summary>
        public const string ContractName = "Vantage.SmartEngineColorManager";
        public const string GetAbility= "GetAbility";
        public const string GetIs24H2OrLater = "GetIs24H2OrLater";
        public const string GetColorManagerState = "GetColorManagerState";
        public const string SetColorManagerState = "SetColorManagerState";
        public const string SetColorManagerStateByScene = "SetColorManagerStateByScene";
        public const string GetColorManagerType = "GetColorManagerType";
        public const string GetColorManagerDetails = "GetColorManagerDetails";
    }

    public class GameToolContract
    {
        /// <summary>
        /// Contract whose commands map to GameToolResponder. Its GetAbility value equals the
        /// color-manager one, and only the contract name tells the two apart.
        /// </summary>
        public const string ContractName = "Vantage.SmartEngineGameTool";
        public const string GetAbility = "GetAbility";
        public const string GetAuxiliaryAimingState = "GetAuxiliaryAimingState";
        public const string SetAuxiliaryAimingState = "SetAuxiliaryAimingState";
        public const string GetAuxiliaryAimingColor = "GetAuxiliaryAimingColor";
        public const string SetAuxiliaryAimingColor = "SetAuxiliaryAimingColor";
        public const string GetFPSState = "GetFPSState";
        public const string SetFPSState = "SetFPSState";
        public const string GameToolReset = "GameToolReset";
        public const string GameToolStart = "GameToolStart";
    }
}
