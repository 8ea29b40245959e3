/*
 * Exposes the current Focus Assist state and a yes-or-no check for focus mode.
 */
namespace NormeVik.Core.Services.FocusAssist
{
    public interface IFocusAssistService
    {
        FocusAssistService.FocusAssistState GetFocusAssistState();
        bool IsFocusModeActive();
    }
}
