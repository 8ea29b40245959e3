using GestureMuteAlert.Utils;
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace GestureMuteAlert.Converter
{
    /// <summary>
    /// Converter for popup window border brush
    /// </summary>
    public class HightContrastBorderBrushConverter : IMultiValueConverter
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
            // Checked before indexing so a short binding list raises a clear message instead of an
            // index error.
            if (values.Length < 2)
            {
                throw new ArgumentException("values must contains two parameters indicate action and high contrast");
            }
            // Unlike the image converters, a missing or non-bool entry here counts as false rather
            // than throwing.
            bool isDarkTheme = values[0] is bool v0 && v0;
            bool isHighContrast = values[1] is bool v1 && v1;
            if (!isHighContrast)
            {
                // Outside high contrast the dark flag is ignored and the system border color is
                // used.
                return new SolidColorBrush(Helper.GetSystemBorderColor());
            }
            if (isDarkTheme)
            {
                // The flag is only passed by ref; its value is not read afterwards.
                bool isRuntimeException = false;
                Color returnColor = Helper.GetHighContrastBorderColor(ref isRuntimeException);
                return new SolidColorBrush(returnColor);
            }
            // High contrast without the dark flag uses the system inactive caption brush, which
            // follows the active high contrast scheme.
            return SystemColors.InactiveCaptionBrush;
        }

        /// <summary>
        /// Not use in this converter
        /// </summary>
        /// <param name="value">visibility value</param>
        /// <param name="targetTypes">types of target,not used in this function</param>
        /// <param name="parameter">parameter indicate which mode the element is used,value can be "Light" or "Dark",Light mode element is used in default light theme of high contrast mode</param>
        /// <param name="culture">culture,not used in this function</param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // No source values are set from the border brush; both flags always come back false.
            return new object[] { false, false };
        }
    }
}
