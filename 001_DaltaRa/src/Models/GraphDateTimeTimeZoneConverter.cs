/*
 * Turns a Microsoft Graph DateTimeTimeZone into a short local date-and-time string. Other values
 * give an empty string, and converting back is unsupported.
 */
using System;
using System.Globalization;
using Microsoft.Graph;
using Xamarin.Forms;

namespace DaltaRa.Models
{
    class GraphDateTimeTimeZoneConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			var dateValue = value as DateTimeTimeZone;
			if (dateValue != null)
			{
				TimeZoneInfo originalZone = TimeZoneInfo.FindSystemTimeZoneById(dateValue.TimeZone);
				DateTimeOffset dateTimeWithTimeZone = DateTimeOffset.Parse(dateValue.DateTime);

				// Uses the source zone's offset at that wall-clock time, so daylight saving is
				// applied. The zone id must exist on the device, or FindSystemTimeZoneById throws.
				TimeSpan hourDifference = originalZone.GetUtcOffset(dateTimeWithTimeZone.DateTime);
				DateTimeOffset newDate = new DateTimeOffset(dateTimeWithTimeZone.DateTime, hourDifference);

				return $"{newDate.LocalDateTime.ToShortDateString()} {newDate.LocalDateTime.ToShortTimeString()}";
			}

			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
