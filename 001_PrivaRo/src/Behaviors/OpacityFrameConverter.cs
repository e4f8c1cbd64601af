using System;
using System.Globalization;
using Xamarin.Forms;

namespace PrivaRo.Behaviors
{
    /// <summary>
    /// Milestone.OpacityFrame to the opacity of its card: a checked card is dimmed to half.
    /// </summary>
    public class OpacityFrameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool dimmed && dimmed ? 0.5 : 1.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double opacity && opacity < 1.0;
        }
    }
}
