/*
 * Turns a bound bool full-charge flag into a pack URI string for an icon in this assembly,
 * charged.png when true and charging.png otherwise; a non-bool value makes the cast throw.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace iBetterChargeWin.Converters
{
    public sealed class IsFullyChargedToPngConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isFullyCharged = (bool)value;

            return isFullyCharged ? "/iBetterChargeWin;component/Icons/charged.png" : "/iBetterChargeWin;component/Icons/charging.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
