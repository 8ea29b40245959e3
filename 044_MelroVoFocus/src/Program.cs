/*
 * Starts or resumes a Windows focus session through FocusSessionManager, then blocks until the
 * session ends or a stop byte arrives on an anonymous pipe. Main checks the arguments, unlocks the
 * limited-access feature to get the manager, starts a background pipe listener on the handle given
 * as the second argument, and then dispatches to Start or Resume. Both handlers wait on the shared
 * _exitEvent, which is set by the pipe listener or by the handler that sees focus turn off.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.UI.Shell;

namespace MelroVo.Focus {
    class Program {
        static readonly List<string> Commands = new List<string> { "start", "resume" };
        /// <summary>
        /// Keys are taken from Commands by index, so the two lists must stay in step. VerifyCommand
        /// only checks membership in Commands, so a command without a handler would pass and then
        /// fail the lookup in Main.
        /// </summary>
        static readonly Dictionary<string, Func<string[], int>> CommandHanders = new Dictionary<string, Func<string[], int>> { { Commands[0], Start }, { Commands[1], Resume } };
        static AutoResetEvent _exitEvent = new AutoResetEvent(false);
        static FocusSessionManager manager = null;

        static int Main(string[] args) {
            if (!VerifyCommand(args)) {
                return -1;
            }

            InitializeFocusManager();

            // The listener must start before dispatch because both handlers block on _exitEvent.
            // Without a manager, only the pipe can release that wait.
            WaitingStopCommand(args[1]);

            return CommandHanders[args[0]].Invoke(args);
        }

        static bool VerifyCommand(string[] args) {
            const int FIXED_ARGS_LENGTH = 2;
            const int ARGS_WITH_TIMEOUT_LENGTH = 3;

            // "resume <handle>" and "start <handle> 25" pass here. "start <handle>" also passes,
            // but Start rejects it for lacking a timeout.
            if ((args.Length != FIXED_ARGS_LENGTH && args.Length != ARGS_WITH_TIMEOUT_LENGTH)
                || !Commands.Contains(args[0])
                || string.IsNullOrEmpty(args[1])) {
                return false;
            }

            return true;
        }

        static void WaitingStopCommand(string pipeHandle) {
            Task.Run(() => {
                try {
                    using (var pipeClient = new AnonymousPipeClientStream(PipeDirection.In, pipeHandle)) {
                        // Byte 1 ends an active session before signalling. Any other value,
                        // including -1 at end of stream, only signals exit.
                        var cmd = pipeClient.ReadByte();
                        if (cmd == 1 && manager != null && FocusSessionManager.IsSupported && manager.IsFocusActive) {
                            manager.DeactivateFocus();
                        }

                        _exitEvent.Set();
                    }
                } catch 
                { 
                    // Without a usable focus manager only this listener can release the main wait.
                    if (manager == null || !FocusSessionManager.IsSupported) {
                        _exitEvent.Set();
                    }
                }
            });
        }

        private static int Start(string[] args) {
            // The timeout is in minutes, so 25 sets the end to 25 minutes after now.
            if (args.Length != 3 || !int.TryParse(args[2], out int timeout)) {
                return -1;
            }

            try {
                if (manager != null && FocusSessionManager.IsSupported) {
                    // An active session is ended before the handler is subscribed, so ending it
                    // does not release the wait.
                    if (manager.IsFocusActive) {
                        manager.DeactivateFocus();
                    }
                    manager.IsFocusActiveChanged += Manager_IsFocusActiveChanged;
                    manager.TryStartFocusSession(DateTimeOffset.Now.AddMinutes(timeout));
                }
            } catch {
                // nothing to do
            }

            _exitEvent.WaitOne();
            return 0;
        }

        private static void Manager_IsFocusActiveChanged(FocusSessionManager sender, object args) {
            // Only the change to inactive ends the wait.
            if (!sender.IsFocusActive) {
                _exitEvent.Set();
            }
        }

        private static void InitializeFocusManager() {
            var ret = LimitedAccessFeatures.TryUnlockFeature("com.microsoft.windows.focussessionmanager.1", "<FEATURE_TOKEN>", "<PUBLISHER_ID> has registered their use of com.microsoft.windows.focussessionmanager.1 with Microsoft and agrees to the terms of use.");

            // Any other status leaves manager null, and the handlers then rely on the pipe alone.
            if (ret.Status == LimitedAccessFeatureStatus.Available
                || ret.Status == LimitedAccessFeatureStatus.AvailableWithoutToken) {
                manager = FocusSessionManager.GetDefault();
            }
        }

        static int Resume(string[] args) {
            try {
                if (manager != null && FocusSessionManager.IsSupported) {
                    // There is nothing to resume, so it returns without waiting.
                    if (!manager.IsFocusActive) {
                        return 0;
                    }
                    manager.IsFocusActiveChanged += Manager_IsFocusActiveChanged;
                }
            } catch {
                // nothing to do
            }

            _exitEvent.WaitOne();
            return 0;
        }
    }
}
