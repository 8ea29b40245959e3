/*
 * Memory diagnostic module. Its descriptions use the memory test description tokens, while its id,
 * contract name and key are fixed lookups in ModuleInformation and ContractConstants.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class MemoryModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.MEMORY_EXTENDED_TEST_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.MEMORY_QUICK_TEST_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.MEMORY; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.MemoryId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.MemoryContractName; }
        }

        public override string Key => ContractConstants.Get.MemoryKey;

        /// <summary>
        /// A single empty list per instance; because reads share it, messages that callers add
        /// remain for later reads.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
