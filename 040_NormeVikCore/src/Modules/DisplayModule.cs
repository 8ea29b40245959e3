/*
 * Display diagnostic module that returns fixed strings from TranslationToken,
 * ModuleInformation.DisplayId and the ContractConstants singleton; it computes nothing and holds
 * no state besides its message list.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class DisplayModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.EXTENDED_DISPLAY_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.QUICK_DISPLAY_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.DISPLAY; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.DisplayId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.DisplayContractName; }
        }

        public override string Key => ContractConstants.Get.DisplayKey;

        /// <summary>
        /// One empty list per instance, shared across reads, so a caller adding to it changes what
        /// later reads see.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
