/*
 * Raises PropertyChanged for the named property, taking the caller's member name when none is
 * passed, and does nothing when there are no subscribers.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace AppSelWindow.ViewModel
{
    public class BaseViewMode : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
