/*
 * Audio controller diagnostic module. Every property returns a fixed value from the translation
 * tokens, the ModuleInformation id table or the ContractConstants singleton, so the pre-scan list
 * is its only instance state.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class AudioControllerModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.AUDIO_CONTROLLER_EXTENDED_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.AUDIO_CONTROLLER_QUICK_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.AUDIO_CONTROLLER; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.AudioControllerId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.AudioControllerContractName; }
        }

        public override string Key => ContractConstants.Get.AudioControllerKey;

        /// <summary>
        /// The list starts empty and the same instance is returned on every read, so messages a
        /// caller adds stay on this module.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
