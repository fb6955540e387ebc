// Stand-in for Xamarin.Plugin.Calendar's Calendar (Xamarin.Plugin.Calendar.Controls) and EventCollection
// (Xamarin.Plugin.Calendar.Models): shows the selected date, which days of its month hold events, and the selected
// day's events realized through EventTemplate (each with the event as BindingContext); it re-renders when
// SelectedDate, Culture, Events or EventTemplate change. The colours are kept as set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Plugin.Calendar.Models;

namespace Xamarin.Plugin.Calendar.Models
{
    public class EventCollection : Dictionary<DateTime, ICollection> { }
}

namespace Xamarin.Plugin.Calendar.Controls
{
    public class Calendar : ContentView
    {
        public static readonly BindableProperty SelectedDateProperty = BindableProperty.Create(nameof(SelectedDate), typeof(DateTime), typeof(Calendar), DateTime.Today, BindingMode.TwoWay,
            propertyChanged: Render);
        public static readonly BindableProperty CultureProperty = BindableProperty.Create(nameof(Culture), typeof(CultureInfo), typeof(Calendar), propertyChanged: Render);
        public static readonly BindableProperty EventsProperty = BindableProperty.Create(nameof(Events), typeof(EventCollection), typeof(Calendar), propertyChanged: Render);
        public static readonly BindableProperty EventTemplateProperty = BindableProperty.Create(nameof(EventTemplate), typeof(DataTemplate), typeof(Calendar), propertyChanged: Render);
        public static readonly BindableProperty ArrowsColorProperty = ColorProperty(nameof(ArrowsColor));
        public static readonly BindableProperty DaysTitleColorProperty = ColorProperty(nameof(DaysTitleColor));
        public static readonly BindableProperty DeselectedDayTextColorProperty = ColorProperty(nameof(DeselectedDayTextColor));
        public static readonly BindableProperty EventIndicatorColorProperty = ColorProperty(nameof(EventIndicatorColor));
        public static readonly BindableProperty EventIndicatorSelectedColorProperty = ColorProperty(nameof(EventIndicatorSelectedColor));
        public static readonly BindableProperty EventIndicatorTextColorProperty = ColorProperty(nameof(EventIndicatorTextColor));
        public static readonly BindableProperty OtherMonthDayColorProperty = ColorProperty(nameof(OtherMonthDayColor));
        public static readonly BindableProperty SelectedDateColorProperty = ColorProperty(nameof(SelectedDateColor));
        public static readonly BindableProperty TodayOutlineColorProperty = ColorProperty(nameof(TodayOutlineColor));

        public Calendar() => Render(this, null, null);

        public DateTime SelectedDate { get => (DateTime)GetValue(SelectedDateProperty); set => SetValue(SelectedDateProperty, value); }
        public CultureInfo Culture { get => (CultureInfo)GetValue(CultureProperty); set => SetValue(CultureProperty, value); }
        public EventCollection Events { get => (EventCollection)GetValue(EventsProperty); set => SetValue(EventsProperty, value); }
        public DataTemplate EventTemplate { get => (DataTemplate)GetValue(EventTemplateProperty); set => SetValue(EventTemplateProperty, value); }
        public Color ArrowsColor { get => (Color)GetValue(ArrowsColorProperty); set => SetValue(ArrowsColorProperty, value); }
        public Color DaysTitleColor { get => (Color)GetValue(DaysTitleColorProperty); set => SetValue(DaysTitleColorProperty, value); }
        public Color DeselectedDayTextColor { get => (Color)GetValue(DeselectedDayTextColorProperty); set => SetValue(DeselectedDayTextColorProperty, value); }
        public Color EventIndicatorColor { get => (Color)GetValue(EventIndicatorColorProperty); set => SetValue(EventIndicatorColorProperty, value); }
        public Color EventIndicatorSelectedColor { get => (Color)GetValue(EventIndicatorSelectedColorProperty); set => SetValue(EventIndicatorSelectedColorProperty, value); }
        public Color EventIndicatorTextColor { get => (Color)GetValue(EventIndicatorTextColorProperty); set => SetValue(EventIndicatorTextColorProperty, value); }
        public Color OtherMonthDayColor { get => (Color)GetValue(OtherMonthDayColorProperty); set => SetValue(OtherMonthDayColorProperty, value); }
        public Color SelectedDateColor { get => (Color)GetValue(SelectedDateColorProperty); set => SetValue(SelectedDateColorProperty, value); }
        public Color TodayOutlineColor { get => (Color)GetValue(TodayOutlineColorProperty); set => SetValue(TodayOutlineColorProperty, value); }

        static BindableProperty ColorProperty(string name) => BindableProperty.Create(name, typeof(Color), typeof(Calendar), Color.Default);

        static void Render(BindableObject bindable, object oldValue, object newValue)
        {
            var calendar = (Calendar)bindable;
            var culture = calendar.Culture ?? CultureInfo.CurrentCulture;
            var day = calendar.SelectedDate.Date;
            var events = (IEnumerable<KeyValuePair<DateTime, ICollection>>)calendar.Events ?? Enumerable.Empty<KeyValuePair<DateTime, ICollection>>();
            var eventDays = events.Where(e => e.Key.Year == day.Year && e.Key.Month == day.Month && e.Value?.Count > 0).Select(e => e.Key.Day).Distinct().OrderBy(d => d);
            // Xamarin.Plugin.Calendar draws a tappable month grid with arrows to change month and
            // marks under event days; here two labels stand for it, so SelectedDate changes only
            // when set or bound, never by a tap.
            var layout = new StackLayout
            {
                Children =
                {
                    new Label { Text = day.ToString("D", culture) },
                    new Label { Text = $"{day.ToString("MMMM yyyy", culture)}, days with events: {string.Join(", ", eventDays)}" }
                }
            };
            foreach (var item in events.Where(e => e.Key.Date == day && e.Value != null).SelectMany(e => e.Value.Cast<object>()))
            {
                var view = calendar.EventTemplate?.CreateContent() as View ?? new Label { Text = item.ToString() };
                view.BindingContext = item;
                layout.Children.Add(view);
            }
            calendar.Content = layout;
        }
    }
}
