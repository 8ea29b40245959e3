using System;
using ThinkKBDAddin.PayloadTypes;

namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// Which keyboard the driver reports, and whether its layout has a key map.
    /// </summary>
    internal class KbdCapabilityAgent
    {
        /// <summary>
        /// True when the driver reports a keyboard version this add-in knows.
        /// </summary>
        public bool IsSupportKeyboardID()
        {
            return new HotkeyVOIPAgent().GetKeyboardVersion() != KBDManagerContractConstants.KBDVersion.KB_CS_MAX;
        }

        /// <summary>
        /// True when the driver gives layout options and the current input layout, by its language
        /// (low word) or its layout id (high word), is one of KBDLayoutId.
        /// </summary>
        public bool IsSupportKeyboardMap()
        {
            uint options = 0;
            if (!new BaseUtilityAgent().GetKBDLayoutOptions(ref options) || options == 0)
            {
                return false;
            }
            try
            {
                long hkl = NativeMethods.GetKeyboardLayout(0).ToInt64();
                return Enum.IsDefined(typeof(KBDLayoutId), (int)(hkl & 0xFFFF))
                    || Enum.IsDefined(typeof(KBDLayoutId), (int)((hkl >> 16) & 0xFFFF));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
