using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Evritra.Messaging.Desktop.Ui.Utilities.Mvvm
{
    public abstract class ObservableObject: INotifyPropertyChanged
    {
        /// <summary>
        /// Occurs when [property changed].
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets or sets a value indicating whether [throw on invalid property name].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [throw on invalid property name]; otherwise, <c>false</c>.
        /// </value>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                return;
            }

            var desc = TypeDescriptor.GetProperties(this)[propertyName];
            if (desc == null)
            {
                var errorMessage = "Invalid property name: " + propertyName;

                if (ThrowOnInvalidPropertyName)
                {
                    throw new ArgumentException(errorMessage);
                }
            }
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if(handler != null)
            {
                var args = new PropertyChangedEventArgs(propertyName);
                handler(this, args);
            }
        }

    }
}
