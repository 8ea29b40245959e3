/*
 * Keeps shown toasts by dialog ID so they can be hidden later. AddToast overwrites any toast
 * already stored under the same ID, so the earlier one can no longer be hidden through this class.
 * HideToast hides the toast and removes its entry, returning true with a message, or false with a
 * message for an unknown ID.
 */
using System;
using System.Collections.Generic;
using Evritra.Modern.Notifications.Toast;
using Evritra.VantageService.Utilities;

namespace GenericMessagingAddin.Utilities
{
    public class ToastDialogManager
    {
        static Dictionary<Guid, ModernToast> _dicToast = new Dictionary<Guid, ModernToast>();
        public static void AddToast(Guid toastDialogId, ModernToast toast)
        {
            try
            {
                _dicToast[toastDialogId] = toast;
            }
            catch (Exception ex)
            {
                LogUtil.Logger.Error($"Failed to add toast. error: {ex.Message}");
            }
        }

        public static Tuple<bool, string> HideToast(Guid toastDialogId)
        {
            if (_dicToast.ContainsKey(toastDialogId))
            {
                // Hide runs before Remove and is not caught, so if Hide throws, the exception
                // reaches the caller and the entry stays stored.
                _dicToast[toastDialogId].Hide();
                _dicToast.Remove(toastDialogId);
                string msg = $"Success to hide toast. ToastDialogId {toastDialogId}";
                LogUtil.Logger.Info(msg);
                return new Tuple<bool, string>(true, msg);
            }
            else
            {
                string msg = $"ToastDialogId don't exist. ToastDialogId {toastDialogId}";
                LogUtil.Logger.Info(msg);
                return new Tuple<bool, string>(false, msg);
            }
        }
    }
}
