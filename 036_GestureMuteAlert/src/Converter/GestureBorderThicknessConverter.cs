/*
 * Maps a bool to a border thickness of 5 when true and 1 when false or null, and maps a thickness
 * back to true only when it equals 5.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace GestureMuteAlert.Converter
{
    public class GestureBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(bool)value)
            {
                return 1;
            }
            else
            {
                return 5;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }

            // 处理值为整数或数字的情况
            if (value is int intValue)
            {
                return intValue == 5;
            }

            // 处理值为浮点数的情况
            if (value is double doubleValue)
            {
                // The 0.001 tolerance absorbs tiny floating point error: for example, 4.9995 gives
                // true while 4.99 gives false.
                return Math.Abs(doubleValue - 5.0) < 0.001;
            }

            // 处理值可以转换为数字的字符串
            if (value is string stringValue)
            {
                // The integer parse runs first; "5.0" fails it and falls through to the double
                // parse, which yields true. Both parses use the current culture.
                if (int.TryParse(stringValue, out int parsedInt))
                {
                    return parsedInt == 5;
                }
                if (double.TryParse(stringValue, out double parsedDouble))
                {
                    return Math.Abs(parsedDouble - 5.0) < 0.001;
                }
            }

            // 不支持的类型返回false
            return false;
        }
    }
}
