using System;
using System.Windows;
using System.Windows.Data;

namespace GestureMuteAlert.Converter
{
    /// <summary>
    /// Converter for Image visibility(used only when high contrast mode is on)
    /// </summary>
    public class HighContrastImageVisibilityConverter : IMultiValueConverter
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
            // values[0] is high contrast on and values[1] is the dark flag; both are cast
            // directly, so a missing or non-bool binding value throws instead of falling back.
            bool isHighContrastMode = (bool)values[0];
            bool isDarkContrast = (bool)values[1];
            string modeParam = parameter as string;
            // Any parameter other than "Light", including null, takes the default branch.
            if (modeParam == "Light")
            {
                // The "Light" element appears only in high contrast with the dark flag set, e.g.
                // (true, true) gives Visible and (false, true) gives Collapsed.
                return isHighContrastMode && isDarkContrast ? Visibility.Visible : Visibility.Collapsed;
            }
            // The default element covers every other case, so exactly one of the "Light" and
            // default images is visible for any input pair.
            return isHighContrastMode && !isDarkContrast || !isHighContrastMode ? Visibility.Visible : Visibility.Collapsed;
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
                    // A visible "Light" element can only come from (true, true), so both flags are
                    // set back together.
                    return new object[] { isVisible, isVisible };
                }
                return new object[] { isVisible, false };
            }
            // A value that is not a Visibility resets both source flags to false.
            return new object[] { false, false };
        }
    }
}
