/*
 * Declares string constants for three contract groups: camera, Dolby and SEARRContract. Each group
 * pairs a contract-name string with its command strings; none of them concern the antenna, and
 * there is no logic.
 */
using Evritra.VantageService.Utilities.EventHub.EventArgs;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace SmartDisplayAddin
{
    /// <summary>
    /// Smart Display Camera Contract
    /// </summary>
    public class SECameraContract
    {
        /// <summary>
        /// Addin & UI shared contract name
        /// </summary>
        public const string ContractNameCamera = "Vantage.SmartEngineCamera";

        #region Contracts

        public const string GetCameraAbility = "GetCameraAbility";

        public const string GetCameraState = "GetCameraState";

        public const string SetGlareState = "SetGlareState";

        public const string SetAvatarState = "SetAvatarState";

        #endregion Contracts
    }

    public class SEDolbyContract
    {
        public const string ContractNameDolby = "Vantage.SmartEngineDolby";

        public const string GetDolbyAbility = "GetDolbyAbility";

        public const string GetDolbyState = "GetDolbyState";

        public const string SetDolbyState = "SetDolbyState";
    }

    public class SEARRContract
    {
        public const string ContractNameARR = "Vantage.SmartEngineAdaptiveRefreshRate";

        /// <summary>
        /// Same text as ContractConstants.GetAbility, so the command string alone does not tell the
        /// two apart.
        /// </summary>
        public const string GetAbility = "GetAbility";

        /// <summary>
        /// Lower-case, underscore-separated values, unlike every other command string in this file.
        /// </summary>
        public const string get_arr = "get_arr";

        public const string set_arr = "set_arr";
    }
}
