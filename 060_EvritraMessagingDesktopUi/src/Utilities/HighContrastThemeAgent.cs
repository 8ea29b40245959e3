using System;
using System.ComponentModel;
using System.Windows;

namespace Evritra.Messaging.Desktop.Ui.Utilities
{
    /// <summary>
    /// Singleton class that manages high contrast theme detection/application.
    /// </summary>
    public class HighContrastThemeAgent
    {
        #region Statics
        private static readonly Lazy<HighContrastThemeAgent> Instance = new Lazy<HighContrastThemeAgent>(() => new HighContrastThemeAgent());

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns></returns>
        public static HighContrastThemeAgent GetInstance()
        {
            return Instance.Value;
        }
        #endregion

        private ResourceDictionary _lastResource;

        private HighContrastThemeAgent()
        {
            SystemParameters.StaticPropertyChanged += SystemParameters_StaticPropertyChanged;
        }

        /// <summary>
        /// Applies the high contrast theme if necessary.
        /// </summary>
        public void ApplyHighContrastThemeIfNecessary()
        {
            try
            {
                var resource = SystemParameters.HighContrast ? GetHighContrastDictionary() : GetPrimaryThemeDictionary();
                if (resource == null)
                {
                    return;
                }

                Application.Current.Resources.MergedDictionaries.Add(resource);
                if (_lastResource != null)
                {
                    Application.Current.Resources.MergedDictionaries.Remove(_lastResource);
                }

                _lastResource = resource;
            }
            catch (Exception)
            {
                // explicit try/catch so as to prevent application level crash
            }
        }

        /// <summary>
        /// Handles the StaticPropertyChanged event of the SystemParameters control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void SystemParameters_StaticPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(SystemParameters.HighContrast))
            {
                ApplyHighContrastThemeIfNecessary();
            }
        }

        /// <summary>
        /// Gets the high contrast dictionary.
        /// </summary>
        /// <returns></returns>
        private ResourceDictionary GetHighContrastDictionary()
        {
            return new ResourceDictionary
            {
                Source = new Uri(
                    "pack://application:,,,/Evritra.Messaging.Desktop.Ui;component/View/Themes/HighContrastThemeDictionary.xaml",
                    UriKind.Absolute)
            };
        }
        /// <summary>
        /// Gets the primary theme dictionary.
        /// </summary>
        /// <returns></returns>
        private ResourceDictionary GetPrimaryThemeDictionary()
        {
            return new ResourceDictionary
            {
                Source = new Uri(
                    "pack://application:,,,/Evritra.Messaging.Desktop.Ui;component/View/Themes/PrimaryThemeDictionary.xaml",
                    UriKind.Absolute)
            };
        }
    }
}
