namespace ThinkKBDAddin.Entry.Agents
{
    /// <summary>
    /// Decodes the driver's shadow (privacy guard) configuration word: the current settings in the
    /// low bits and the capabilities from bit 16 up, as FnStateAgent does for the Fn state.
    /// </summary>
    internal class PrivacyGuardAgent
    {
        private const uint SHADOWCONFIG_LEVEL_MASK = 0xFF;
        private const uint SHADOWCONFIG_PASSWORD_ON = 1 << 8;
        private const uint SHADOWCAPABILITY_PRIVACYGUARD = 1 << 16;
        private const uint SHADOWCAPABILITY_ONPASSWORD = 1 << 17;

        public bool PrivacyGuardCapability { get; set; }

        public bool PrivacyGuardOnPasswordCapability { get; set; }

        /// <summary>The shadow level, as SetShadowLevel takes it.</summary>
        public uint PrivacyGuard { get; set; }

        public bool PrivacyGuardOnPassword { get; set; }

        public bool GetPrivacyGuardCapability()
        {
            uint config = 0;
            if (!new BaseUtilityAgent().GetShadowConfig(ref config))
            {
                return false;
            }
            PrivacyGuardCapability = (config & SHADOWCAPABILITY_PRIVACYGUARD) != 0;
            PrivacyGuardOnPasswordCapability = (config & SHADOWCAPABILITY_ONPASSWORD) != 0;
            return true;
        }

        public bool GetPrivacyGuardSettings()
        {
            uint config = 0;
            if (!new BaseUtilityAgent().GetShadowConfig(ref config))
            {
                return false;
            }
            PrivacyGuard = config & SHADOWCONFIG_LEVEL_MASK;
            PrivacyGuardOnPassword = (config & SHADOWCONFIG_PASSWORD_ON) != 0;
            return true;
        }
    }
}
