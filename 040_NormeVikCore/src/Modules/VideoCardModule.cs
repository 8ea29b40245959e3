/*
 * Video card diagnostic module. ModuleId returns the text id VideoCardId rather than the numeric
 * VideoCardModuleId, and its name, descriptions and contract values are fixed lookups.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class VideoCardModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.VIDEO_CARD_EXTENDED_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.VIDEO_CARD_QUICK_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.VIDEO_CARD; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.VideoCardId;}
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.VideoCardContractName; }
        }

        public override string Key => ContractConstants.Get.VideoCardKey;

        /// <summary>
        /// Starts empty and is the same list on every read, so messages that callers add stay on
        /// this module.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
