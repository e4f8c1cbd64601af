using System;
using System.Globalization;
using Xamarin.Forms;

namespace PrivaRo.Behaviors
{
    /// <summary>
    /// Milestone.WidthGrid to the width of the checkmark column of a milestone card: a fifth of
    /// the card's width while milestones are being selected, nothing otherwise.
    /// </summary>
    public class WidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool open && open
                ? new GridLength(0.2, GridUnitType.Star)
                : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is GridLength width && width.Value > 0;
        }
    }
}
