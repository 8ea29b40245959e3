/*
 * WPF value converter that maps true to Visible and false or null to Collapsed, with a ConvertBack
 * that turns Visible back into true.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace GestureMuteAlert.Converter
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value that is not a bool makes this cast throw InvalidCastException.
            if (value == null || !(bool)value)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility == true)
            {
                var v = (Visibility)value;
                // Hidden and Collapsed both map back to false, as does any value that is not a
                // Visibility.
                return v == Visibility.Visible ? true : false;
            }
            return false;
        }
    }
}
