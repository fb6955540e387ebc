/*
 * A calendar inline event that carries its source Evento and a colour string.
 */
using DaltaRa.Structure;
using Syncfusion.SfCalendar.XForms;
using Xamarin.Forms.Internals;

namespace DaltaRa.Views
{
	[Preserve(AllMembers = true)]
	public class CustomCalendarAppointment : CalendarInlineEvent
	{
		public Evento evento { get; set; }
		public string color { get; set; }


	}
}
