/*
 * Bindable string source: XAML binds to its indexer with a key, and Refresh switches the culture
 * and tells every binding to read again.
 */
using System.ComponentModel;
using System.Globalization;
using GestureMuteAlert.Properties;
using Evritra.VantageService.Utilities.LogUtil;

namespace GestureMuteAlert.Utils
{
    public class LocalizedStrings : INotifyPropertyChanged
    {
        private readonly string _owner;

        private CultureInfo _culture;

        public LocalizedStrings(string name) : this()
        {
            _owner = name;
        }

        /// <summary>
        /// Captures the UI culture at construction, so lookups use it until Refresh supplies
        /// another.
        /// </summary>
        private LocalizedStrings()
        {
            _culture = CultureInfo.CurrentUICulture;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string key]
        {
            get
            {
                return StringResources.ResourceManager.GetString(key, _culture);
            }
        }

        public void Refresh(CultureInfo ci)
        {
            _culture = ci;
            LogUtil.Logger.Info(_owner + "-> fresh UI binding with new language: " + ci.Name);
            // An empty property name tells WPF that all properties, the indexer included, have
            // changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
        }
    }
}
