// Stand-in for Syncfusion's SfCalendar package (Syncfusion.SfCalendar.XForms): the inline event that CalendarPage's
// events derive from, the styles dictionary it merges (no keys: nothing reads one) and the event arguments its
// handlers take. There is no SfCalendar view: 001 shows Xamarin.Plugin.Calendar's Calendar.
using System;
using Xamarin.Forms;

namespace Syncfusion.SfCalendar.XForms
{
    public class CalendarInlineEvent
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool IsAllDay { get; set; }
        public string Subject { get; set; }
        public Color Color { get; set; }
        public Color BackgroundColor { get; set; }
    }

    public class SfCalendarStyles : ResourceDictionary { }

    public class SelectionChangedEventArgs : EventArgs { }

    public class MonthChangedEventArgs : EventArgs { }
}
