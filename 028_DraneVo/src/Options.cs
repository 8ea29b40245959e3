/*
 * Declares the command-line switches that CommandLineParser fills into an Options instance. Entry
 * is the only required value, and the boolean switches record why or how the process was launched.
 */
using CommandLine;


namespace DraneVo
{
    public class Options
    {
        /// <summary>
        /// Required, so a missing --entry makes parsing fail. Program then sees a null or empty
        /// Entry and quits before any UI starts.
        /// </summary>
        [Option("entry", Required = true, HelpText = "entry UI name")]
        public string Entry { get; set; }

        [Option("msgNotificationArgs", Required = false, HelpText = "Messaging notification arguments")]
        public string MsgNotificationArgs { get; set; }

        /// <summary>
        /// CommandLineHelper treats AMO on its own, with none of the other start switches, as a
        /// hotkey launch.
        /// </summary>
        [Option("AMO", Required = false, HelpText = "AMO par for show and hide")]
        public bool AMO { get; set; }

        [Option("StartByContractEnable", Required = false, HelpText = "Start By Contract Battery Widget Enable")]
        public bool StartByContractEnable { get; set; }

        [Option("StartInSessionLogon", Required = false, HelpText = "Start when SessionLogon")]
        public bool StartInSessionLogon { get; set; }

        [Option("StartInSessionUnlock", Required = false, HelpText = "Start when SessionUnlock")]
        public bool StartInSessionUnlock { get; set; }

        [Option("StartWhenCheckStatus", Required = false, HelpText = "Start when check status")]
        public bool StartWhenCheckStatus { get; set; }

        [Option("StartInInstaller", Required = false, HelpText = "Start when installed")]
        public bool StartInInstaller { get; set; }

        [Option("Restart", Required = false, HelpText = "Restart")]
        public bool Restart { get; set; }

        [Option("StartByToastNotification", Required = false, HelpText = "Start when Toast Notification")]
        public bool StartByToastNotification { get; set; }
    }
}
