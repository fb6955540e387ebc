using System;
using System.Globalization;
using Xamarin.Forms;

namespace DaltaRa.Converters
{
    /// <summary>
    /// The user's like as the icon the pages use: "like" when liked, else "dislike".
    /// </summary>
    public class LikeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool like && like ? "like" : "dislike";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
