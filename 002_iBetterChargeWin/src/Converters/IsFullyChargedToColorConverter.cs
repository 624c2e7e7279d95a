/*
 * Turns a bound bool full-charge flag into one of two hex color strings, the first when true; a
 * non-bool value makes the cast throw, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace iBetterChargeWin.Converters
{
    public sealed class IsFullyChargedToColorConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isFullyCharged = (bool) value;

            return isFullyCharged ? "#01A651" : "#FFCD02";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
