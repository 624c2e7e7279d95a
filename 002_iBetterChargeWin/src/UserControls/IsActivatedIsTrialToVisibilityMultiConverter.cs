/*
 * Turns two bound flags, activation and trial, into a Visibility, with the converter parameter
 * picking one of two complementary groups of elements. An element passing "SerialTB" is shown only
 * when the app is activated and not on trial. Every other element is shown in all other states.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace iBetterChargeWin.UserControls
{
    public sealed class IsActivatedIsTrialToVisibilityMultiConverter : IMultiValueConverter
    {
        #region Interface IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding order matters: the first value is the activation flag and the second is
            // the trial flag. Both must be booleans, because the casts throw otherwise.
            bool isActivated = (bool)values[0];
            bool isTrial = (bool)values[1];

            string ignoreStr = parameter != null ? parameter.ToString() : string.Empty;

            // The comparison is exact and case-sensitive, so any other parameter, or none, gets
            // the inverse result.
            bool ignoreExp = String.Equals(ignoreStr, "SerialTB");

            if (isActivated && !isTrial)
            {
                if (ignoreExp)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }


            if (ignoreExp)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
