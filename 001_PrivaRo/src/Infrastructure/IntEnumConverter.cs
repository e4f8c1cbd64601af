/*
 * Binding converter between enum values and their integer form.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace PrivaRo.Infrastructure
{
        public class IntEnumConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Anything that is not an enum, including null, becomes 0.
                return value is Enum ? (int)value : 0;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Input that is not an int yields the int 0, not a value of targetType.
                return value is int ? Enum.ToObject(targetType, value) : 0;
            }
        }
    
}
