/*
 * Message scenarios from Normal to Expand, with explicit values 0 to 5.
 */
namespace GenericMessagingAddin.Model
{
    public enum MeesageScenario
    {
        Normal   = 0,
        Alarm    = 1,
        Reminder = 2,
        IncomingCall = 3,
        Urgent = 4,
        Expand = 5,
    }
}
