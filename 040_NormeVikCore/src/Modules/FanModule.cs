/*
 * Fan diagnostic module. ModuleId gives the text id FanId rather than the numeric FanModuleId, and
 * the contract name and key are read from ContractConstants.Get on each access.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class FanModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.FAN_EXTENDED_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.FAN_QUICK_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.FAN; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.FanId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.FanContractName; }
        }

        public override string Key => ContractConstants.Get.FanKey;

        /// <summary>
        /// Empty at start and shared between reads, so added messages persist.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
