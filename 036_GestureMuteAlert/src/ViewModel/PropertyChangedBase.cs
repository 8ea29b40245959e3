/*
 * Raises PropertyChanged for the view models, with CallerMemberName supplying the name when a
 * property setter calls NotifyPropertyChanged without an argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GestureMuteAlert.ViewModel
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
