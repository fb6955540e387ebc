using System;
using System.Globalization;
using Xamarin.Forms;

namespace DaltaRa.Converters
{
    /// <summary>
    /// A date sent as text (a ticket's Fecha) shown as dd/MM/yyyy; text that is no date stays as it is.
    /// </summary>
    public class FechaStringValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DateTime.TryParse(value as string, out DateTime fecha) ? fecha.ToString("dd/MM/yyyy") : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
