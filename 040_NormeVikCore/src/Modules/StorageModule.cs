/*
 * Storage diagnostic module. Its descriptions come from the generic EXTENDED_TESTS_TOOLTIP and
 * QUICK_TESTS_TOOLTIP tokens rather than storage-specific ones; its id, contract name and key are
 * fixed lookups.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class StorageModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.EXTENDED_TESTS_TOOLTIP; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.QUICK_TESTS_TOOLTIP; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.STORAGE; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.StorageId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.StorageContractName; }
        }

        public override string Key => ContractConstants.Get.StorageKey;

        /// <summary>
        /// One empty list per instance, returned on every read, so caller additions persist.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
