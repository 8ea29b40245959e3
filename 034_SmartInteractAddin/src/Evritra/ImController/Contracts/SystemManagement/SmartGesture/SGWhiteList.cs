/*
 * Plain data holders for filter lists, with public fields and no JSON attributes. SGWhiteList
 * groups four Item lists, PrivacyProtectionList holds one, and an Item pairs a Filter string with
 * a Set of strings.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Evritra.VantageService.Utilities.SerializeUtil;
using Newtonsoft.Json;

namespace Evritra.ImController.Contracts.SystemManagement.SmartGesture
{
    public class SGWhiteList
    {
        public List<Item> TouchCommonList;
        public List<Item> TouchpadOnlyList;
        public List<Item> TouchscreenOnlyList;
        public List<Item> TofWhiteList;
    }

    public class PrivacyProtectionList
    {
        public List<Item> PrivacyProtectionBlackList;
    }

    public class Item
    {
        public string Filter;
        public List<string> Set;
    }
}
