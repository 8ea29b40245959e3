using System;
using Evritra.VantageService.Utilities.Contract;

namespace Evritra.Modern.Contracts.Keyboard
{
    public interface IKeyboard
    {
        bool CheckHandle();
        uint GetKblOutput(uint input);
        uint GetKblLevels();
        uint GetKBLROutput(uint input);
        uint GetKBLAOutput(uint input);
        bool IsSupportBacklight();
        bool IsSupportTopRowFunctions();
        CapabilityResponse GetCapabilityResponse();
        KeyboardSettingsResponse GetKeyboardSettings();
        KeyboardSettingsResponse GetBacklightStatus();
        KeyboardSettingsResponse GetPrimeKeySetting();
        KeyboardSettingsResponse GetFnLockStatus();
        CommonResponse SetFnLockStatus(KeyboardSettingsRequest request);
        Response GetCapability(string payload, Action<Response> progressCallback = null);
        Response GetAllSettings(string payload, Action<Response> progressCallback = null);
        Response GetBacklight(string payload, Action<Response> progressCallback = null);
        Response SetBacklight(string payload, Action<Response> progressCallback = null);
        Response SetBacklightReserve(string payload, Action<Response> progressCallback = null);
        Response SetBacklightAutoDim(string payload, Action<Response> progressCallback = null);
        Response GetPrimeKey(string payload, Action<Response> progressCallback = null);
        Response GetFnLock(string payload, Action<Response> progressCallback = null);
        Response SetFnLock(string payload, Action<Response> progressCallback = null);
        void FnLockStatusRestoreDefault();
        void KeyboardBacklightRestoreDefault();
    }
}
