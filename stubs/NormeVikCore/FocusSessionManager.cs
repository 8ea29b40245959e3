// Stand-in for the Windows Runtime class Windows.UI.Shell.FocusSessionManager (the Windows 11 shell
// focus session). Off Windows there is no shell focus session: GetDefault gives no manager, as the
// real API does where the feature is missing.
using System;

namespace Windows.UI.Shell
{
    public sealed class FocusSessionManager
    {
        private FocusSessionManager() { }

        public bool IsFocusActive { get; private set; }

        public static bool IsSupported => false;

        public static FocusSessionManager GetDefault() => null;

        public event Windows.Foundation.TypedEventHandler<FocusSessionManager, object> IsFocusActiveChanged;

        public void TryStartFocusSession(DateTimeOffset endTime)
        {
            IsFocusActive = true;
            IsFocusActiveChanged?.Invoke(this, null);
        }

        public void DeactivateFocus()
        {
            IsFocusActive = false;
            IsFocusActiveChanged?.Invoke(this, null);
        }
    }
}
