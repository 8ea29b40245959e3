/*
 * Defines the VPN type enum and the alert and notification interval enums.
 */
namespace BrivoRix.PayloadTypes
{
    public enum Vpntype
    {
        Local = 0,
        Windows = 1,
        PreDefined = 2,
    }

    public enum Alert
    {
        Init = -1,
        One = 0,
        Five = 1,
        Ten = 2,
        UntilOnLookerLeaves = 3,
        /// <summary>
        /// Seven is stored as 4 here but as 3 in Notification, so values differ between the two
        /// enums.
        /// </summary>
        Seven = 4,
    }

    public enum Notification
    {
        Init = -1,
        One = 0,
        Five = 1,
        Ten = 2,
        Seven = 3,
    }
}
