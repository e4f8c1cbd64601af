using System;
using System.Globalization;
using Xamarin.Forms;

namespace PrivaRo.Behaviors
{
    /// <summary>
    /// Milestone.CheckmarkImageSource to the image beside its card: the check mark the loading
    /// popup also shows when checked, the empty white circle when not.
    /// </summary>
    public class CheckmarkImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ImageSource.FromFile(value is bool check && check ? "circleok.png" : "circlewhite.png");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is FileImageSource file && file.File == "circleok.png";
        }
    }
}
