/*
 * Sensors diagnostic module. Each property forwards a fixed value from TranslationToken,
 * ModuleInformation.SensorsId or ContractConstants.Get, so the module computes nothing at run
 * time.
 */
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    public sealed class SensorsModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.SENSORS_EXTENDED_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.SENSORS_QUICK_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.SENSORS; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.SensorsId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.SensorsContractName; }
        }

        public override string Key => ContractConstants.Get.SensorsKey;

        /// <summary>
        /// The same empty list is returned on every read, so any message a caller adds persists on
        /// this instance.
        /// </summary>
        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
