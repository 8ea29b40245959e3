using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;
using System.Collections.Generic;

namespace NormeVik.Core.Modules
{
    /// <summary>
    /// Module for Bluetooth. It maps it to its translated texts, its identifier and its contract
    /// name and key, and it has no pre-scan warnings.
    /// </summary>
    public sealed class BluetoothModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.BLUETOOTH_EXTENDED_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.BLUETOOTH_QUICK_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.BLUETOOTH; }
        }

        public override string ModuleId
        {
            get { return ModuleInformation.BluetoothId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.BluetoothContractName; }
        }

        public override string Key => ContractConstants.Get.BluetoothKey;

        public override List<Message> PreScanMessages { get; } = new List<Message>();
    }
}
