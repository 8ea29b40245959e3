/*
 * Decodes the single word returned by BaseUtilityAgent.GetFunctionState into Fn-key flags. The low
 * bits carry the current state (Fn lock, sticky Fn, primary F1–F12), and bits 16, 20 and 24 carry
 * whether each feature is supported. GetFnState and GetFnCapability each make their own API call
 * and fill only their own half of the properties, so a caller that wants both must call both.
 */
using Evritra.VantageService.Utilities;

namespace ThinkKBDAddin.Entry.Agents
{
    class FnStateAgent
    {
        private const uint FNSTATE_PRIMARY_F1F12KEYS = 1 << 8;
        private const uint FNSTATE_STICKY_ENABLED    = 1 << 4;
        private const uint FNSTATE_FNLK_ON           = 1 << 0;

        /// <summary>
        /// Capability masks sit 16 bits above the state bits: Fn lock at bit 16, sticky at bit 20
        /// and primary at bit 24.
        /// </summary>
        private const uint FNSTATECAPABILITY_FNLK    = 1 << 16;
        private const uint FNSTATECAPABILITY_STICKY  = 1 << 20;
        private const uint FNSTATECAPABILITY_PRIMARY = 1 << 24;

        private bool _primaryFunction;
        private bool _fnStickKey;
        private bool _fnLock;

        private bool _primaryFunctionCapabilty;
        private bool _fnStickKeyCapability;
        private bool _fnLockCapability;

        public FnStateAgent()
        {
            _primaryFunction = false;
            _fnStickKey = false;
            _fnLock = false;

            _primaryFunctionCapabilty = false;
            _fnStickKeyCapability = false;
            _fnLockCapability = false;
        }

        /// <summary>
        /// Get Fn Key state
        /// </summary>
        /// <returns></returns>
        public bool GetFnState()
        {
            bool result = false;
            // On failure nothing is assigned, so the properties keep their previous values (false
            // on a new instance) and only the return value shows the failure.
            uint state = uint.MaxValue;
            BaseUtilityAgent baseUtilityAgent = new BaseUtilityAgent();
            if (baseUtilityAgent.GetFunctionState(ref state))
            {
                // Example: state 0x00110011 gives FnLock and FnStickKey true and FnPrimaryFunction
                // false; GetFnCapability on the same word gives lock and sticky capability true
                // and primary capability false.
                FnPrimaryFunction = (state & FNSTATE_PRIMARY_F1F12KEYS) != 0;
                FnStickKey = (state & FNSTATE_STICKY_ENABLED) != 0;
                FnLock = (state & FNSTATE_FNLK_ON) != 0;
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Get Fn capability
        /// </summary>
        /// <returns></returns>
        public bool GetFnCapability()
        {
            bool result = false;
            uint state = uint.MaxValue;
            BaseUtilityAgent baseUtilityAgent = new BaseUtilityAgent();
            if (baseUtilityAgent.GetFunctionState(ref state))
            {
                FnPrimaryFunctionCapability = (state & FNSTATECAPABILITY_PRIMARY) != 0;
                FnStickKeyCapability = (state & FNSTATECAPABILITY_STICKY) != 0;
                FnLockCapability = (state & FNSTATECAPABILITY_FNLK) != 0;                
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Restart the machine
        /// </summary>
        /// <returns></returns>
        public bool RestartMachine()
        {
            // Forwards to BaseUtilityAgent; no Fn state is read or changed.
            BaseUtilityAgent baseutilityAgent = new BaseUtilityAgent();
            return baseutilityAgent.RestartMachine();
        }

        /// <summary>
        /// These properties hold the values last decoded by GetFnState or GetFnCapability; the
        /// public setters store a value without touching the keyboard.
        /// </summary>
        public bool FnPrimaryFunctionCapability
        {
            get { return _primaryFunctionCapabilty; }
            set { _primaryFunctionCapabilty = value; }
        }

        public bool FnStickKeyCapability
        {
            get { return _fnStickKeyCapability; }
            set { _fnStickKeyCapability = value; }
        }

        public bool FnLock
        {
            get { return _fnLock; }
            set { _fnLock = value; }
        }

        public bool FnPrimaryFunction
        {
            get { return _primaryFunction; }
            set { _primaryFunction = value; }
        }

        public bool FnStickKey
        {
            get { return _fnStickKey; }
            set { _fnStickKey = value; }
        }
        public bool FnLockCapability
        {
            get { return _fnLockCapability; }
            set { _fnLockCapability = value; }
        }
    }
}
