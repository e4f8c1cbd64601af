/*
 * Binding converter that inverts a bool in both directions.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PrivaRo.Infrastructure
{
        public class NegateBooleanConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // value must be a bool; null or any other type makes the cast throw.
                return (bool)value ? false : true;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (bool)value ? false : true;
            }
        }
}
