/*
 * How a user ended a notification: None, Timeout, XButton or EffectiveArea.
 */
namespace GenericMessagingAddin.Visualization.WindowsNotifications
{
    public enum UserActionType
    {
        None,
        Timeout,
        XButton,
        EffectiveArea
    }
}
