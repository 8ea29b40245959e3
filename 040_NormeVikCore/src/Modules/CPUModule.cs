/*
 * CPU diagnostic module. ModuleId returns the text id CpuId, not the numeric CpuModuleId that
 * ModuleInformation also holds, and the contract values come from ContractConstants.Get.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class CPUModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.CPU_EXTENDED_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.CPU_QUICK_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.CPU; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.CpuId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.CpuContractName; }
        }

        public override string Key => ContractConstants.Get.CpuKey;

        /// <summary>
        /// An empty list fixed at construction; every read shares it, so additions made by a caller
        /// persist.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
