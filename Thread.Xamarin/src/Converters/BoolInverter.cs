/*
 * A value converter that negates a boolean in both directions, so a binding shows the opposite of
 * its flag.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Thread.Xamarin.Converters
{
    public class BoolInverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes this cast throw.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
