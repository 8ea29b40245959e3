/*
 * WPF value converter that shows an element when the bound bool is false and collapses it when
 * true; a null value also counts as false and yields Visible.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace GestureMuteAlert.Converter
{
    public class BoolReverseToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(bool)value)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility == true)
            {
                var v = (Visibility)value;
                // This is the inverse of Convert: Visible gives false, while Collapsed or Hidden
                // gives true.
                return v == Visibility.Visible ? false : true;
            }
            return false;
        }
    }
}
