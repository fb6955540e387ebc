// The phone platform stand-in: DisplayAlert, DisplayActionSheet and DisplayPromptAsync, taken from the pages'
// MessagingCenter signals, shown as one `ALERT title | message | buttons` line and answered by a command.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaRa.Platform
{
    public enum AlertKind { Alert, ActionSheet, Prompt }

    /// <summary>A dialog that a page opened; Answer is set once it is answered.</summary>
    public sealed class Alert
    {
        internal AlertArguments AlertArgs;
        internal ActionSheetArguments SheetArgs;
        internal PromptArguments PromptArgs;

        public AlertKind Kind { get; internal set; }
        public string Title { get; internal set; }
        public string Message { get; internal set; }
        public string Accept { get; internal set; }
        public string Cancel { get; internal set; }
        public string Destruction { get; internal set; }
        /// <summary>The buttons in the order shown: an action sheet's own buttons, then destruction, then accept and cancel.</summary>
        public IReadOnlyList<string> Buttons { get; internal set; }
        /// <summary>The page that opened it.</summary>
        public Page Page { get; internal set; }
        public bool IsAnswered { get; internal set; }
        /// <summary>What the app got: true/false for an alert, the chosen button or typed text (null for cancel) otherwise.</summary>
        public object Answer { get; internal set; }

        /// <summary>The line the text screen prints.</summary>
        public string Line
        {
            get
            {
                var buttons = string.Join(" ", Buttons.Select(b => "[" + b + "]"));
                if (Kind == AlertKind.Prompt) buttons += (buttons.Length > 0 ? " " : "") + "[answer <text>]";
                return "ALERT " + Screen.OneLine(Title) + " | " + Screen.OneLine(Message) + " | " + buttons;
            }
        }

        public override string ToString() => Line;
    }

    static class Dialogs
    {
        static readonly object owner = new object();
        static readonly List<Alert> pending = new List<Alert>();

        public static Alert Current
        {
            get { lock (pending) return pending.Count > 0 ? pending[0] : null; }
        }

        public static Alert Last { get; private set; }

        static readonly List<Alert> all = new List<Alert>();

        public static Alert[] AllAlerts()
        {
            lock (pending) return all.ToArray();
        }

        public static void Reset()
        {
            lock (pending)
            {
                pending.Clear();
                all.Clear();
                Last = null;
            }
            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (page, a) => Add(Dialog(AlertKind.Alert, page, a.Title, a.Message, a.Accept, a.Cancel, a, null)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (page, a) => Add(new Alert
            {
                Kind = AlertKind.ActionSheet,
                SheetArgs = a,
                Page = page,
                Title = a.Title,
                Message = null,
                Cancel = a.Cancel,
                Destruction = a.Destruction,
                Buttons = (a.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray(),
            }));
            MessagingCenter.Subscribe<Page, PromptArguments>(owner, Page.PromptSignalName, (page, a) => Add(Dialog(AlertKind.Prompt, page, a.Title, a.Message, a.Accept, a.Cancel, null, a)));
        }

        /// <summary>An alert or a prompt: a title, a message and the accept and cancel buttons.</summary>
        static Alert Dialog(AlertKind kind, Page page, string title, string message, string accept, string cancel, AlertArguments alertArgs, PromptArguments promptArgs) => new Alert
        {
            Kind = kind,
            AlertArgs = alertArgs,
            PromptArgs = promptArgs,
            Page = page,
            Title = title,
            Message = message,
            Accept = accept,
            Cancel = cancel,
            Buttons = new[] { accept, cancel }.Where(b => b != null).ToArray(),
        };

        static void Add(Alert alert)
        {
            lock (pending)
            {
                pending.Add(alert);
                all.Add(alert);
                Last = alert;
            }
            MainThread.Touch();
        }

        public static bool IsAnswer(string verb) => verb == "ok" || verb == "cancel" || verb == "choose" || verb == "answer";

        /// <summary>Answers the alert on screen; returns an error line, or null.</summary>
        public static string Answer(string verb, string arg)
        {
            var alert = Current;
            if (alert == null) return "no alert to answer";
            object result;
            bool found = true;
            switch (alert.Kind)
            {
                case AlertKind.Alert:
                    if (verb == "ok") result = alert.Accept != null;
                    else if (verb == "cancel") result = false;
                    else if (verb == "choose" && Same(arg, alert.Accept)) result = true;
                    else if (verb == "choose" && Same(arg, alert.Cancel)) result = false;
                    else { result = null; found = false; }
                    break;
                case AlertKind.ActionSheet:
                    if (verb == "cancel") result = alert.Cancel;
                    else if (verb == "choose") result = alert.Buttons.FirstOrDefault(b => Same(arg, b)) ?? alert.Buttons.FirstOrDefault(b => Contains(b, arg));
                    else result = null;
                    found = verb == "cancel" || result != null;
                    break;
                default:
                    // An answer longer than MaxLength is cut to that length, where a phone's field
                    // would stop taking characters. Ok gives back the initial value, as if nothing
                    // was typed.
                    var p = alert.PromptArgs;
                    if (verb == "ok" || (verb == "choose" && Same(arg, alert.Accept))) result = p.InitialValue ?? "";
                    else if (verb == "cancel" || (verb == "choose" && Same(arg, alert.Cancel))) result = null;
                    else if (verb == "answer") result = p.MaxLength > 0 && (arg ?? "").Length > p.MaxLength ? arg.Substring(0, p.MaxLength) : (arg ?? "");
                    else { result = null; found = false; }
                    break;
            }
            if (!found)
            {
                if (verb == "answer") return "this alert takes no text: ok, cancel or choose <button>";
                if (verb == "ok") return "choose <button> or cancel";
                return "no button '" + arg + "' on this alert";
            }

            lock (pending) pending.Remove(alert);
            alert.IsAnswered = true;
            alert.Answer = result;
            if (alert.AlertArgs != null) alert.AlertArgs.SetResult((bool)result);
            else if (alert.SheetArgs != null) alert.SheetArgs.SetResult((string)result);
            else alert.PromptArgs.SetResult((string)result);
            return null;
        }

        static bool Same(string a, string b) => a != null && b != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Contains(string text, string part) => !string.IsNullOrEmpty(part) && text != null && text.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
