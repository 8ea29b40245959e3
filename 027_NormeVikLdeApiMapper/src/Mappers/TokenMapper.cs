/*
 * Rewrites diagnostic token names into their MOTHERBOARD_-prefixed form through a fixed lookup
 * table. Only the listed tokens are rewritten, and any other token is passed back unchanged. Each
 * call writes Info and Trace entries through LoggerFactory.
 */
using NormeVik.Core.Factories;
using System.Collections.Generic;

namespace NormeVik.LdeApi.Mapper.Mappers
{
    public class TokenMapper
    {
        /// <summary>
        /// The table is shared by all instances and filled once when the type initializes, and each
        /// value is its key with MOTHERBOARD_ in front. Keys are compared ordinally and
        /// case-sensitively. A duplicate key in this initializer would throw during type
        /// initialization, and every later use of TokenMapper would then fail.
        /// </summary>
        private static readonly Dictionary<string, string> _fixedTokensMapper = new Dictionary<string, string>()
        {
            //RTCTest
            {"RTC_TEST","MOTHERBOARD_RTC_TEST" },
            {"RTC_TEST_DESCRIPTION","MOTHERBOARD_RTC_TEST_DESCRIPTION" },

            //PCITest
            {"PCI_/_PCI-E_TEST","MOTHERBOARD_PCI_/_PCI-E_TEST" },
            {"PCI_/_PCI-E_TEST_DESCRIPTION","MOTHERBOARD_PCI_/_PCI-E_TEST_DESCRIPTION" },
            //Chipset Test
            {"CHIPSET_TEST","MOTHERBOARD_CHIPSET_TEST" },
            {"CHIPSET_TEST_DESCRIPTION","MOTHERBOARD_CHIPSET_TEST_DESCRIPTION" },
            //USB Test
            {"USB_TEST","MOTHERBOARD_USB_TEST" },
            {"USB_TEST_DESCRIPTION","MOTHERBOARD_USB_TEST_DESCRIPTION" },

            //Common tokens
            //USB Test
            {"USB_HOST_CONTROLLER_COUNT","MOTHERBOARD_USB_HOST_CONTROLLER_COUNT" },
            {"PCI_DEVICE_COUNT","MOTHERBOARD_PCI_DEVICE_COUNT" },

            //RTC
            {"RTC_PRESENT","MOTHERBOARD_RTC_PRESENT"},
            //PCI
            { "PCI_SLOT","MOTHERBOARD_PCI_SLOT"},
            { "PCI_CLASS_NAME","MOTHERBOARD_PCI_CLASS_NAME"},
            { "PCI_SUBCLASS_NAME","MOTHERBOARD_PCI_SUBCLASS_NAME" },

            //USB tokens
            { "USB_VERSION", "MOTHERBOARD_USB_VERSION" },
            { "USB_CLASS_NAME", "MOTHERBOARD_USB_CLASS_NAME" },
            { "USB_VENDOR_ID", "MOTHERBOARD_USB_VENDOR_ID" },
            { "USB_SUBCLASS_NAME", "MOTHERBOARD_USB_SUBCLASS_NAME" },
            { "USB_PRODUCT_ID", "MOTHERBOARD_USB_PRODUCT_ID" },
            { "USB_VENDOR", "MOTHERBOARD_USB_VENDOR" },
            { "USB_PRODUCT", "MOTHERBOARD_USB_PRODUCT" },
            { "RTC_YES", "MOTHERBOARD_RTC_YES" },
            { "RTC_NO", "MOTHERBOARD_RTC_NO" }
        };

        public string UnexpectedTokenToExpectedToken(string token)
        {
            LoggerFactory.Info<TokenMapper>("Start", "UnexpectedTokenToExpectedToken");
            // For example, "USB_TEST" returns "MOTHERBOARD_USB_TEST", while "usb_test" or
            // "DISK_TEST" comes back exactly as given. A null token throws ArgumentNullException
            // from TryGetValue.
            if (!_fixedTokensMapper.TryGetValue(token, out string expectedToken))
            {
                LoggerFactory.Trace<TokenMapper>($"Translate token not recognized: {token}", "UnexpectedTokenToExpectedToken");
                return token;
            }
            LoggerFactory.Trace<TokenMapper>($"Returning with {expectedToken}", "UnexpectedTokenToExpectedToken");
            LoggerFactory.Info<TokenMapper>("End", "UnexpectedTokenToExpectedToken");
            return expectedToken;
        }
    }
}
