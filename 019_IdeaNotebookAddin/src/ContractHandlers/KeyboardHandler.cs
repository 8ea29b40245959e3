/*
 * Exposes keyboard operations as static methods, each forwarding straight to one IKeyboard
 * instance held in a static field that IdeaNotebookAgent.GetInstance() fills at type
 * initialization. The methods taking a payload and a progress callback match
 * RequestDispatcher.CommandHandler and are the ones the dispatcher map routes to; the typed
 * methods are not in that map. No method catches exceptions, so for dispatched commands a throw
 * from the keyboard source is turned into an error response by RequestDispatcher.HandleRequest.
 */
using Evritra.Modern.Contracts.Keyboard;
using Evritra.VantageService.Utilities.Contract;
using System;

namespace IdeaNotebookAddin.ContractHandlers
{
    public static class KeyboardHandler
    {
        private static IKeyboard keyboard = IdeaNotebookAgent.GetInstance();

        // for mock and test
        public static void SetMockKeyboard(IKeyboard keyboard)
        {
            // Qualified with the class name because the parameter shares the field's name; without
            // the qualifier, the assignment would overwrite only the parameter and leave the field
            // unchanged.
            KeyboardHandler.keyboard = keyboard;
        }

        /// <summary>
        /// What input means and what the returned number holds are decided entirely by the
        /// IKeyboard implementation; nothing is checked or converted here.
        /// </summary>
        public static uint GetKblOutput(uint input)
        {
            return keyboard.GetKblOutput(input);
        }

        public static uint GetKblLevels()
        {
            return keyboard.GetKblLevels();
        }

        public static uint GetKBLROutput(uint input)
        {
            return keyboard.GetKBLROutput(input);
        }

        public static uint GetKBLAOutput(uint input)
        {
            return keyboard.GetKBLAOutput(input);
        }

        public static bool IsSupportBacklight()
        {
            return keyboard.IsSupportBacklight();
        }

        public static bool IsSupportTopRowFunctions()
        {
            return keyboard.IsSupportTopRowFunctions();
        }

        public static KeyboardSettingsResponse GetPrimeKeySetting()
        {
            return keyboard.GetPrimeKeySetting();
        }

        public static KeyboardSettingsResponse GetFnLockStatus()
        {
            return keyboard.GetFnLockStatus();
        }

        public static bool CheckHandle()
        {
            return keyboard.CheckHandle();
        }

        public static CapabilityResponse GetCapabilityResponse()
        {
            return keyboard.GetCapabilityResponse();
        }

        public static KeyboardSettingsResponse GetBacklightStatus()
        {
            return keyboard.GetBacklightStatus();
        }

        public static KeyboardSettingsResponse GetKeyboardSettings()
        {
            return keyboard.GetKeyboardSettings();
        }

        /// <summary>
        /// Payload and callback pass through untouched, so parsing, validation and any progress
        /// updates are left to the IKeyboard implementation.
        /// </summary>
        public static Response GetCapability(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.GetCapability(payload, progressCallback);
        }

        public static Response GetAllSettings(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.GetAllSettings(payload, progressCallback);
        }

        public static Response GetBacklight(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.GetBacklight(payload, progressCallback);
        }

        public static Response SetBacklight(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.SetBacklight(payload, progressCallback);
        }

        public static Response SetBacklightReserve(string payload, Action<Response> progressCallback = null)
        {
           return keyboard.SetBacklightReserve(payload, progressCallback);
        }

        public static Response SetBacklightAutoDim(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.SetBacklightAutoDim(payload, progressCallback);
        }

        public static Response GetPrimeKey(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.GetPrimeKey(payload, progressCallback);
        }

        public static Response GetFnLock(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.GetFnLock(payload, progressCallback);
        }

        public static Response SetFnLock(string payload, Action<Response> progressCallback = null)
        {
            return keyboard.SetFnLock(payload, progressCallback);
        }

        /// <summary>
        /// Typed counterpart of SetFnLock that takes an already built request and returns
        /// CommonResponse instead of a dispatcher Response.
        /// </summary>
        public static CommonResponse SetFnLockStatus(KeyboardSettingsRequest request)
        {
            return keyboard.SetFnLockStatus(request);
        }

        /// <summary>
        /// Restore calls return nothing and catch nothing, so a failure shows up only as an
        /// exception at the caller.
        /// </summary>
        public static void FnLockStatusRestoreDefault()
        {
            keyboard.FnLockStatusRestoreDefault();
        }

        public static void KeyboardBacklightRestoreDefault()
        {
            keyboard.KeyboardBacklightRestoreDefault();
        }
    }
}
