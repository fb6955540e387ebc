using System;
using System.Globalization;
using DaltaRa.Views;
using Xamarin.Forms;

namespace DaltaRa.Converters
{
    /// <summary>
    /// A calendar event's time for its badge: "Todo el día" for all-day events, else its start time.
    /// </summary>
    public class FechaEventoValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var evento = (value as CustomCalendarAppointment)?.evento;
            if (evento == null)
                return "";
            return evento.todoDia ? "Todo el día" : evento.fechaHoraInicio.ToString("HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
