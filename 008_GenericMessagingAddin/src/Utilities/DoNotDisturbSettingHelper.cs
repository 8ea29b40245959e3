/*
 * Turns the badge state on when the Do Not Disturb setting is hidden from the user.
 * CheckDoNotDisturbSettingAsync first asks IsDoNotDisturbSettingUIVisiable, which reads a
 * hypothesis group. When that group says the UI is visible, the user's own choice is left alone.
 * Otherwise a false badge state from BadgeServiceHelper is switched to true through
 * RequestResponder.SetBadgeStateAndNotifyStateChanged.
 */
namespace GenericMessagingAddin.Utilities
{
    using System;
    using System.Threading.Tasks;
    using GenericMessagingAddin.Shared;
    using GenericMessagingAddin.Services.Badge;
    using GenericMessagingAddin.Shared.Telemetry;
    using Evritra.VantageService.Utilities;

    public class DoNotDisturbSettingHelper
    {
        public static async Task CheckDoNotDisturbSettingAsync()
        {
            try
            {
                if (IsDoNotDisturbSettingUIVisiable())
                {
                    LogUtil.Logger.Info("Do Not Disturb UI is visible. set the state by user.");
                    return;
                }
                var state = BadgeServiceHelper.GetInstance().GetBadgeState();
                LogUtil.Logger.Info($"Do Not Disturb UI is invisible. need check the state. state is {state}");
                // Only a false state is changed; an already-true state is left as is, so repeated
                // calls make no further change.
                if (!state)
                {
                    LogUtil.Logger.Info("Do Not Disturb UI is invisible. set the state true");
                    await RequestResponder.GetInstance().SetBadgeStateAndNotifyStateChanged(true);
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged here and none is rethrown to the caller.
                LogUtil.Logger.Error($"Exception while checking Do Not Disturb state. ErrMsg: {ex.Message}");
            }
        }

        private static bool IsDoNotDisturbSettingUIVisiable()
        {
            bool notificationCenterDontDisturb = false;
            // A missing group falls back to "false", and text bool.TryParse rejects also leaves
            // false, so the UI counts as visible only when the group reads true in any letter
            // case.
            if (bool.TryParse(DeviceFilterHelper.GetHypothesisGroup("NotificationCenterDontDisturb") ?? "false",out var result))
            {
                notificationCenterDontDisturb = result;
            }
            LogUtil.Logger.Info($"NotificationCenterDontDisturb is {notificationCenterDontDisturb}");
            return notificationCenterDontDisturb;
        }
    }
}
