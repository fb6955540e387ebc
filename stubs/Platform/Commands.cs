// The phone platform stand-in: the text screen's commands (tap, type, pick, back, tab, menu, refresh, swipe,
// push, pause, resume, the alert answers), done as a finger would on the phone, through the Forms controllers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Plugin.FirebasePushNotification;
using Xamarin.Forms;

namespace DaltaRa.Platform
{
    static class Commands
    {
        /// <summary>Runs one command on the main thread against the screen last shown; returns an error line or null.</summary>
        public static string Run(string verb, string arg, Screen screen)
        {
            if (Dialogs.IsAnswer(verb)) return Dialogs.Answer(verb, arg);
            if (verb == "back" && Dialogs.Current != null) return Dialogs.Answer("cancel", "");   // Android's back cancels a dialog
            if (Dialogs.Current != null) return "an alert is open: ok, cancel, choose <button> or answer <text>";
            switch (verb)
            {
                case "tap": return Tap(arg, screen);
                case "type": return Type(arg, screen);
                case "pick": return Pick(arg, screen);
                case "back": return Pages.Back();
                case "tab": return Pages.Tab(arg);
                case "menu": return Pages.Menu();
                case "refresh": return Refresh(screen);
                case "swipe": return Swipe(arg, screen);
                case "push": return Push(arg);
                case "pause": return Pages.Pause();
                case "resume": return Pages.Resume();
                default: return "unknown command '" + verb + "' ";
            }
        }

        // tap

        static string Tap(string arg, Screen screen)
        {
            if (string.IsNullOrEmpty(arg)) return "tap what? tap <text>, tap <name> or tap #n";
            Target target;
            if (arg.StartsWith("#") && int.TryParse(arg.Substring(1), out int n))
            {
                target = screen.Rows.FirstOrDefault(r => r.Row == n);
                if (target == null) return "no row #" + n;
                return TapRow(target, screen);
            }
            // `tap <text or name>@n`: the n-th of the views that match, in screen order.
            var nth = Regex.Match(arg, @"^(.+)@(\d+)$");
            var found = Find(screen.Targets.Where(t => !t.IsInput || IsToggle(t.Element)), nth.Success ? nth.Groups[1].Value : arg);
            if (found.Count == 0) return "nothing to tap named or showing '" + arg + "'";
            var tappable = found.Where(t => CanTap(t, screen)).ToList();
            if (tappable.Count == 0) tappable = found;
            target = tappable.ElementAtOrDefault(nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0);
            if (target == null) return "only " + tappable.Count + " views match '" + nth.Groups[1].Value + "'";
            if (target.Row > 0) return TapRow(target, screen);
            return TapElement(target, arg, screen);
        }

        static bool IsToggle(Element e) => e is CheckBox || e is Switch || e is RadioButton;

        /// <summary>Candidates in screen order: by x:Name, then by shown text, then by text containing it.</summary>
        static List<Target> Find(IEnumerable<Target> targets, string arg)
        {
            var list = targets.ToList();
            var found = list.Where(t => t.Name == arg).ToList();
            if (found.Count == 0) found = list.Where(t => t.Name != null && string.Equals(t.Name, arg, StringComparison.OrdinalIgnoreCase)).ToList();
            if (found.Count == 0) found = list.Where(t => Screen.Same(t.Text, arg) || Screen.Same(t.Key, arg)).ToList();
            if (found.Count == 0) found = list.Where(t => Screen.Same(FileName(t.Text), arg)).ToList();
            if (found.Count == 0) found = list.Where(t => Screen.Contains(t.Text, arg)).ToList();
            return found;
        }

        static string FileName(string source)
        {
            if (string.IsNullOrEmpty(source)) return null;
            int slash = Math.Max(source.LastIndexOf('/'), source.LastIndexOf('\\'));
            return slash >= 0 ? source.Substring(slash + 1) : source;
        }

        static bool CanTap(Target t, Screen screen)
        {
            if (t.Row > 0 || t.Element is ToolbarItem || t.Element is IButtonController || IsToggle(t.Element)) return true;
            if (t.Span != null && t.Span.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return true;
            for (Element a = t.Element; a != null && !(a is Page); a = a.Parent)
            {
                if (a is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return true;
                if (screen.RowRoots.ContainsKey(a)) return true;
            }
            return false;
        }

        static string TapElement(Target target, string arg, Screen screen)
        {
            var e = target.Element;
            if (e is ToolbarItem item)
            {
                if (!item.IsEnabled) return "'" + arg + "' is disabled";
                ((IMenuItemController)item).Activate();
                return null;
            }
            if (target.Span != null)
            {
                var spanTaps = target.Span.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (spanTaps.Count > 0)
                {
                    foreach (var tap in spanTaps) tap.SendTapped((View)e);
                    return null;
                }
            }
            // A disabled view gives an error line here, where a tap on the phone would pass with
            // no effect.
            if (e is VisualElement ve && !ve.IsEnabled) return "'" + arg + "' is disabled";
            switch (e)
            {
                case IButtonController button:
                    button.SendClicked();
                    return null;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case RadioButton radio:
                    radio.IsChecked = true;
                    return null;
            }
            for (Element a = e; a != null && !(a is Page); a = a.Parent)
            {
                if (a is View v && SendTapped(v)) return null;
                if (screen.RowRoots.TryGetValue(a, out var row)) return TapRow(row, screen);
            }
            return "'" + arg + "' cannot be tapped";
        }

        /// <summary>Sends a tap to the view's own TapGestureRecognizers (one tap each); false if it has none.</summary>
        static bool SendTapped(View view)
        {
            var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps.Count == 0) return false;
            var single = taps.Where(t => t.NumberOfTapsRequired <= 1).ToList();
            // When a view has only multi-tap recognizers, one tap command fires the first of them,
            // which on a phone would need its full count of taps.
            foreach (var tap in single.Count > 0 ? single : taps.Take(1).ToList()) tap.SendTapped(view);
            return true;
        }

        static string TapRow(Target row, Screen screen)
        {
            var root = row.RowView;
            if (root != null && SendTapped(root)) return null;
            switch (row.Owner)
            {
                case ListView list:
                    if (!row.Cell.IsEnabled) return "row #" + row.Row + " is disabled";
                    if (row.Group >= 0) list.NotifyRowTapped(row.Group, row.Index, row.Cell);
                    else list.NotifyRowTapped(row.Index, row.Cell);
                    return null;
                case SelectableItemsView items:
                    if (items.SelectionMode == SelectionMode.Single) items.SelectedItem = row.Item;
                    else if (items.SelectionMode == SelectionMode.Multiple)
                    {
                        var selected = items.SelectedItems.ToList();
                        if (!selected.Remove(row.Item)) selected.Add(row.Item);
                        items.UpdateSelectedItems(selected);
                    }
                    else return "row #" + row.Row + " cannot be tapped";
                    return null;
                case CarouselView _:
                    return "row #" + row.Row + " cannot be tapped";
            }
            if (root != null)
            {
                foreach (var view in Descendants(root))
                {
                    if (!view.IsVisible) continue;
                    if (SendTapped(view)) return null;
                    if (view is IButtonController button && view.IsEnabled)
                    {
                        button.SendClicked();
                        return null;
                    }
                }
            }
            var selectedItem = row.Owner == null ? null : Screen.Property(row.Owner.GetType(), "SelectedItem", typeof(object));
            if (selectedItem != null && selectedItem.CanWrite)
            {
                selectedItem.SetValue(row.Owner, row.Item);
                return null;
            }
            return "row #" + row.Row + " cannot be tapped";
        }

        static IEnumerable<View> Descendants(View root)
        {
            var queue = new Queue<Element>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                if (e is View v)
                {
                    if (!v.IsVisible) continue;
                    yield return v;
                }
                foreach (var child in ((IElementController)e).LogicalChildren) queue.Enqueue(child);
            }
        }

        // type and pick

        /// <summary>The input whose [key] or x:Name begins the argument (the longest wins; `key@n`: the n-th input of that key, in screen order), and the rest of the argument.</summary>
        static Target Input(string arg, Screen screen, out string value)
        {
            value = null;
            var inputs = screen.Targets.Where(t => t.IsInput).ToList();
            string best = null;
            int bestLength = -1, nth = 1;
            foreach (var key in inputs.SelectMany(Keys))
            {
                if (key.Length <= (best?.Length ?? -1) || !arg.StartsWith(key, StringComparison.OrdinalIgnoreCase)) continue;
                var suffix = Regex.Match(arg.Substring(key.Length), @"^(?:@(\d+))?(?= |$)");
                if (!suffix.Success) continue;
                best = key;
                bestLength = key.Length + suffix.Length;
                nth = suffix.Groups[1].Success ? int.Parse(suffix.Groups[1].Value) : 1;
            }
            if (best == null) return null;
            value = arg.Length > bestLength ? arg.Substring(bestLength + 1) : "";
            return inputs.Where(t => Keys(t).Contains(best, StringComparer.OrdinalIgnoreCase)).ElementAtOrDefault(nth - 1);
        }

        static IEnumerable<string> Keys(Target t)
            => new[] { t.Name, t.Key, (t.Element as RadioButton)?.GroupName }.Where(k => !string.IsNullOrEmpty(k)).Distinct();

        static string Type(string arg, Screen screen)
        {
            var target = Input(arg ?? "", screen, out string text);
            if (target == null || !(target.Element is InputView input)) return "no entry '" + FirstWord(arg) + "' on this screen";
            if (!input.IsEnabled || input.IsReadOnly) return "'" + (target.Name ?? target.Key) + "' is read-only";
            // The whole text is set in one step, so TextChanged comes once rather than once per
            // keystroke as on a phone. The focus flag set around it still gives Focused and
            // Unfocused.
            input.SetValue(VisualElement.IsFocusedPropertyKey, true);
            input.Text = text;
            input.SetValue(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        static string Pick(string arg, Screen screen)
        {
            var target = Input(arg ?? "", screen, out string value);
            if (target == null) return "nothing to pick named '" + FirstWord(arg) + "' on this screen";
            var e = target.Element;
            if (e is VisualElement ve && !ve.IsEnabled) return "'" + (target.Name ?? target.Key) + "' is disabled";
            switch (e)
            {
                case Picker picker:
                {
                    var items = picker.Items;
                    int index = items.IndexOf(items.FirstOrDefault(i => Screen.Same(i, value)));
                    if (index < 0) index = items.IndexOf(items.FirstOrDefault(i => Screen.Contains(i, value)));
                    if (index < 0) return "no choice '" + value + "' in " + (target.Name ?? target.Key);
                    // On a phone a tap focuses the Picker and opens its list. Here SelectedIndex
                    // is set directly, with no Focused or Unfocused.
                    picker.SelectedIndex = index;
                    return null;
                }
                case DatePicker date:
                {
                    var day = ParseDate(value, date.Date);
                    if (day == null) return "not a date: '" + value + "' (yyyy-MM-dd or a day of the month)";
                    date.SetValue(VisualElement.IsFocusedPropertyKey, true);
                    date.Date = day.Value;
                    date.SetValue(VisualElement.IsFocusedPropertyKey, false);
                    return null;
                }
                case TimePicker time:
                {
                    if (!TimeSpan.TryParseExact(value, new[] { @"h\:mm", @"hh\:mm", @"h\:mm\:ss" }, CultureInfo.InvariantCulture, out var t))
                        return "not a time: '" + value + "' (HH:mm)";
                    time.SetValue(VisualElement.IsFocusedPropertyKey, true);
                    time.Time = t;
                    time.SetValue(VisualElement.IsFocusedPropertyKey, false);
                    return null;
                }
                case CheckBox check:
                    check.IsChecked = ParseBool(value, !check.IsChecked);
                    return null;
                case Switch toggle:
                    toggle.IsToggled = ParseBool(value, !toggle.IsToggled);
                    return null;
                case RadioButton radio:
                {
                    // `pick <group> <choice>` picks the radio of the group that shows that choice.
                    if (!string.IsNullOrEmpty(radio.GroupName) && Screen.Same(FirstWord(arg), radio.GroupName) && target.Name != radio.GroupName && value.Length > 0)
                    {
                        var choice = screen.Targets.Select(t => t.Element).OfType<RadioButton>()
                            .FirstOrDefault(r => r.GroupName == radio.GroupName && (Screen.Same(RadioText(r), value) || Screen.Same(r.Value?.ToString(), value)));
                        if (choice == null) return "no choice '" + value + "' in " + radio.GroupName;
                        choice.IsChecked = true;
                        return null;
                    }
                    radio.IsChecked = ParseBool(value, true);
                    return null;
                }
                case Slider slider:
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double sv)) return "not a number: '" + value + "'";
                    slider.Value = sv;
                    return null;
                case Stepper stepper:
                    if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double tv)) return "not a number: '" + value + "'";
                    stepper.Value = tv;
                    return null;
            }
            var selected = Screen.Property(e.GetType(), "SelectedDate", typeof(DateTime)) ?? Screen.Property(e.GetType(), "SelectedDate", typeof(DateTime?));
            if (selected != null)
            {
                var day = ParseDate(value, ShownMonth(e, selected));
                if (day == null) return "not a date: '" + value + "' (yyyy-MM-dd or a day of the shown month)";
                selected.SetValue(e, day.Value);
                return null;
            }
            return "cannot pick on '" + (target.Name ?? target.Key) + "'";
        }

        static string RadioText(RadioButton radio) => radio.Content is View ? null : radio.Content?.ToString();

        /// <summary>The month a calendar shows: its ShownDate, DisplayDate or MoveToDate, else the selected date, else today.</summary>
        static DateTime ShownMonth(Element calendar, PropertyInfo selected)
        {
            foreach (var name in new[] { "ShownDate", "DisplayDate", "MoveToDate" })
            {
                var p = Screen.Property(calendar.GetType(), name, typeof(DateTime));
                if (p != null && p.GetValue(calendar) is DateTime d && d != default) return d;
            }
            return selected.GetValue(calendar) as DateTime? ?? DateTime.Today;
        }

        static DateTime? ParseDate(string value, DateTime month)
        {
            value = (value ?? "").Trim();
            if (int.TryParse(value, out int day))
            {
                if (day < 1 || day > DateTime.DaysInMonth(month.Year, month.Month)) return null;
                return new DateTime(month.Year, month.Month, day);
            }
            if (DateTime.TryParseExact(value, new[] { "yyyy-MM-dd", "yyyy-M-d", "d-M-yyyy", "d/M/yyyy", "dd-MM-yyyy", "dd/MM/yyyy" },
                CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                return date;
            return null;
        }

        static bool ParseBool(string value, bool empty)
        {
            switch ((value ?? "").Trim().ToLowerInvariant())
            {
                case "": return empty;
                case "true": return true;
                default: return false;
            }
        }

        static string FirstWord(string arg)
        {
            arg = (arg ?? "").Trim();
            int space = arg.IndexOf(' ');
            return space < 0 ? arg : arg.Substring(0, space);
        }

        // refresh, swipe, push

        static string Refresh(Screen screen)
        {
            var e = screen.Refreshables.FirstOrDefault();
            switch (e)
            {
                case null:
                    return "nothing to refresh on this screen";
                case ListView list:
                    list.BeginRefresh();
                    return null;
                case RefreshView refresh:
                    refresh.IsRefreshing = true;
                    return null;
            }
            var command = (ICommand)Screen.Property(e.GetType(), "RefreshCommand", typeof(ICommand)).GetValue(e);
            var parameter = e.GetType().GetProperty("RefreshCommandParameter", BindingFlags.Public | BindingFlags.Instance)?.GetValue(e);
            if (!command.CanExecute(parameter)) return "refresh is not possible now";
            command.Execute(parameter);
            return null;
        }

        static string Swipe(string arg, Screen screen)
        {
            if (!int.TryParse((arg ?? "").Trim(), out int n) || n < 0) return "swipe <n>: n is the item's index, from 0";
            var e = screen.Rotators.FirstOrDefault();
            if (e == null) return "nothing to swipe on this screen";
            // The carousel jumps straight to index n, where a finger swipe on a phone moves one
            // item at a time.
            if (e is CarouselView carousel) carousel.Position = n;
            else Screen.Property(e.GetType(), "SelectedIndex", typeof(int)).SetValue(e, n);
            return null;
        }

        static string Push(string arg)
        {
            var parts = (arg ?? "").Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return "push <funcionalidad> [link]";
            // This imitates the user opening a notification by calling NotificationOpened directly
            // with funcionalidad and link, not through the receiving of a message.
            var link = parts.Length > 1 ? parts[1].Trim() : "";
            ((FirebasePushNotificationManager)CrossFirebasePushNotification.Current).NotificationOpened(
                new Dictionary<string, object> { { "funcionalidad", parts[0] }, { "link", link ?? "" } });
            return null;
        }
    }
}
