/*
 * Reports whether a Windows focus session is active, guarded by ApiInformation checks made once
 * per instance.
 */
using NormeVik.Core.Wrapper.Interfaces;

using Windows.Foundation.Metadata;
using Windows.UI.Shell;

namespace NormeVik.Core.Wrapper
{
    public class FocusSessionManagerWrapper : IFocusSessionManagerWrapper
    {
        public bool IsFocusActive
        {
            get
            {
                // When the type or GetDefault is missing, the cached value is returned; it stays
                // false because only the line below sets it.
                if (!_isTypePresent || !_isMethodPresent)
                {
                    return _fallbackFocusState;
                }

                // A null default manager keeps the previously cached state instead of resetting
                // it.
                _fallbackFocusState = FocusSessionManager.GetDefault()?.IsFocusActive ?? _fallbackFocusState;
                return _fallbackFocusState;
            }
        }

        private readonly bool _isTypePresent = ApiInformation.IsTypePresent(typeof(FocusSessionManager).FullName);
        private readonly bool _isMethodPresent = ApiInformation.IsMethodPresent(typeof(FocusSessionManager).FullName, nameof(FocusSessionManager.GetDefault));
        private bool _fallbackFocusState;
    }
}
