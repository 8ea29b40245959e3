/*
 * Treats a launch as an AMO hotkey launch only when --AMO is set and none of the other
 * launch-reason switches, nor Restart, are set.
 */
namespace DraneVo.Utilities
{
    public class CommandLineHelper
    {
        public static bool IsLaunchedByAmoHotKey(Options opt)
        {
            // A null Options, as from a failed parse, counts as not a hotkey launch.
            if (opt == null) return false;
            return opt.AMO
                && !opt.StartByContractEnable
                && !opt.StartInSessionLogon
                && !opt.StartInSessionUnlock
                && !opt.StartWhenCheckStatus
                && !opt.StartInInstaller
                && !opt.Restart;
        }
    }
}
