/*
 * Reports through one property whether a focus session is currently active.
 */
namespace NormeVik.Core.Wrapper.Interfaces
{
    public interface IFocusSessionManagerWrapper
    {
        bool IsFocusActive { get; }
    }
}
