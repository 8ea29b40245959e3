/*
 * Wireless diagnostic module. Unlike the modules with a fixed empty list, it builds its pre-scan
 * messages on demand: each read scans the machine's network interfaces and, when no Wi-Fi adapter
 * is up, returns one warning to disable airplane mode.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using NormeVik.Core.DataTypes;
using NormeVik.Core.Modules.Util;
using NormeVik.Core.Resources;

namespace NormeVik.Core.Modules
{
    public sealed class WirelessModule : BaseModule
    {
        public override string ExtendedDescription
        {
            get { return TranslationToken.WIRELESS_EXTENDED_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string QuickDescription
        {
            get { return TranslationToken.WIRELESS_QUICK_DIAGNOSTIC_DESCRIPTION; }
        }

        public override string ModuleName
        {
            get { return TranslationToken.WIRELESS; }
        }
        public override string ModuleId
        {
            get { return ModuleInformation.WirelessId; }
        }

        public override string ContractName
        {
            get { return ContractConstants.Get.WirelessContractName; }
        }

        public override string Key => ContractConstants.Get.WirelessKey;

        public override List<Message> PreScanMessages
        {
            get
            {
                // Each read builds a new list, so caller additions are lost and the interface scan
                // runs again.
                List<Message> messages = new List<Message>();
                if (IsWirelessDisconnected())
                {
                    messages.Add(new Message() { Id = "enable-wifi", Description = TranslationToken.DISABLE_AIRPLANE_MODE, Severity = Message.SeverityType.Warning });
                }

                return messages;
            }
        }

        private bool IsWirelessDisconnected()
        {
            // Returns false at the first interface that is both up and Wireless80211. An active
            // wired link does not count, and a machine with no Wi-Fi adapter, or only adapters
            // that are down, reports disconnected.
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus == OperationalStatus.Up && adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
