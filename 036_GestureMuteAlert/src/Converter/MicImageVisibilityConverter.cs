using System;
using System.Windows;
using System.Windows.Data;

namespace GestureMuteAlert.Converter
{
    /// <summary>
    /// Converter for microphone visibility
    /// </summary>
    public class MicImageVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Convert from variables to values
        /// </summary>
        /// <param name="values">input source</param>
        /// <param name="targetType">target type,not used in this function</param>
        /// <param name="parameter">parameter indicate which mode the element is used,value can be "Light" or "Dark",Light mode element is used in default light theme of high contrast mode</param>
        /// <param name="culture">culture,not used in this function</param>
        /// <returns></returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects at least three bool values in this order; a missing or non-bool entry throws
            // on the cast.
            bool isHighContrastMode = (bool)values[0];
            bool isDarkContrast = (bool)values[1];
            bool isMicMute = (bool)values[2]; // mute is true, unmute is false
            string modeParam = parameter as string;
            // Any parameter other than "Light", including null, takes the default branch.
            if (modeParam == "Light")
            {
                // Outside high contrast the "Light" image marks the unmuted state; in high
                // contrast it follows the dark flag, e.g. (false, false, false) gives Visible.
                return isHighContrastMode && isDarkContrast || (!isHighContrastMode && !isMicMute) ? Visibility.Visible : Visibility.Collapsed;
            }
            // Outside high contrast the default image marks the muted state, so exactly one of the
            // two images shows for any input.
            return isHighContrastMode && !isDarkContrast || (!isHighContrastMode && isMicMute) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Convert visibility value in UI elements to status in ViewModel
        /// </summary>
        /// <param name="value">visibility value</param>
        /// <param name="targetTypes">types of target,not used in this function</param>
        /// <param name="parameter">parameter indicate which mode the element is used,value can be "Light" or "Dark",Light mode element is used in default light theme of high contrast mode</param>
        /// <param name="culture">culture,not used in this function</param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility visibility)
            {
                bool isVisible = visibility == Visibility.Visible;
                string modeParam = parameter as string;
                if (modeParam == "Light")
                {
                    // The mute flag cannot be recovered from visibility alone, so it is always
                    // returned false.
                    return new object[] { isVisible, isVisible, false };
                }
                // Visible here is sent back as high contrast and muted together, although it could
                // also come from high contrast without the dark flag.
                return new object[] { isVisible, false, isVisible };
            }
            // A value that is not a Visibility resets all three flags to false.
            return new object[] { false, false, false };
        }
    }
}
