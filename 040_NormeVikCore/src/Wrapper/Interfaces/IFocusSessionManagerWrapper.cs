using Windows.UI.Shell;

namespace NormeVik.Core.Wrapper.Interfaces
{
    /// <summary>
    /// Abstraction over the shell focus state so that callers can be tested.
    /// </summary>
    public interface IFocusSessionManagerWrapper
    {
        /// <summary>
        /// Gets a value indicating whether focus is active.
        /// With Focus active, certain app's notifications are not displayed to the user.
        /// </summary>
        /// <value>
        /// <c>true</c> if is focus active; otherwise, <c>false</c>.
        /// </value>
        bool IsFocusActive { get; }
    }
}
