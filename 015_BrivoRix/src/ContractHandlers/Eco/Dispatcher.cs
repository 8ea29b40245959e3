using Evritra.VantageService.Utilities.RegistryUtil;
using BrivoRix.Entry.Events;

namespace BrivoRix.ContractHandlers.Eco
{
    /// <summary>
    /// The vendor process-management service's power slider ("dispatcher"): present when its
    /// PowerSlider key holds a current setting, whose number is the PowerMode value.
    /// </summary>
    public class Dispatcher : IDispatcher
    {
        public const string PowerSliderPath = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Services\EvritraProcessManagement\Performance\PowerSlider";

        private const string CurrentSetting = "ITS_CurrentSetting";

        private static IRegistryQuery _lastRegistry;

        private readonly IRegistryQuery _registry;

        public Dispatcher(IRegistryQuery registry)
        {
            _registry = registry;
            _lastRegistry = registry;
        }

        /// <summary>
        /// A change of the PowerSlider key re-reads the dispatcher mode and tells the widget.
        /// </summary>
        public static void DispatcherChanged(string value)
        {
            var dispatcher = new Dispatcher(_lastRegistry ?? new RegistryHelper());
            if (dispatcher.IsAvailable())
            {
                CustomEventUtil.UpdateDispatcherModeEvent(dispatcher.GetPowerMode());
            }
        }

        public bool IsAvailable() => ReadSetting() != null;

        public bool IsCreatorSupported() => _registry.QueryValue(PowerSliderPath, "CreatorSupported") == "1";

        public bool IsAITurboSupported() => _registry.QueryValue(PowerSliderPath, "AITurboSupported") == "1";

        public PowerMode GetPowerMode()
        {
            var setting = ReadSetting();
            return setting >= (int)PowerMode.Efficiency && setting <= (int)PowerMode.Creator
                ? (PowerMode)setting.Value
                : PowerMode.Other;
        }

        public bool SetPowerMode(PowerMode type)
        {
            if (type == PowerMode.Other || !IsAvailable() || (type == PowerMode.Creator && !IsCreatorSupported()))
            {
                return false;
            }

            return _registry.WriteValue(PowerSliderPath, CurrentSetting, (int)type, false, RegistryValueType.DWord);
        }

        private int? ReadSetting()
        {
            return int.TryParse(_registry.QueryValue(PowerSliderPath, CurrentSetting), out var value) ? value : (int?)null;
        }
    }
}
