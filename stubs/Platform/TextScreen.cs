// The phone platform stand-in: the text screen's public face and the main loop. It settles the main thread
// (queue empty, no HTTP request in flight, a short quiet), prints the page and runs one command a line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace DaltaRa.Platform
{
    public static class TextScreen
    {
        static Screen last;
        static int stuckAsyncVoids;

        /// <summary>The longest a settle waits for the app (then it prints anyway, with a BUSY line).</summary>
        public static TimeSpan MaxSettle { get; set; } = TimeSpan.FromSeconds(15);

        /// <summary>How long nothing must run on the main thread before the screen is printed.</summary>
        public static TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(40);

        /// <summary>How long a running async void method (an event handler, OnAppearing...) is waited for without progress.</summary>
        public static TimeSpan AsyncIdle { get; set; } = TimeSpan.FromSeconds(2);

        /// <summary>The screen text last printed (or built).</summary>
        public static string Last => last?.Text ?? "";

        /// <summary>The alert waiting for an answer, or null.</summary>
        public static Alert Alert => Dialogs.Current;

        /// <summary>The last alert that a page opened, answered or not.</summary>
        public static Alert LastAlert => Dialogs.Last;

        /// <summary>Every alert opened since Init, in order.</summary>
        public static IReadOnlyList<Alert> Alerts => Dialogs.AllAlerts();

        internal static void Reset()
        {
            last = null;
            stuckAsyncVoids = 0;
        }

        /// <summary>The screen as it is now, without waiting (lines printed since are not included).</summary>
        public static string Render()
        {
            using (MainThread.Attach())
            {
                last = Screen.Build();
                return last.Text;
            }
        }

        /// <summary>Pumps the main thread until it settles or max (default MaxSettle) passes; true if it settled.</summary>
        public static bool Settle(TimeSpan? max = null)
        {
            using (MainThread.Attach())
            {
                SettleCore(max ?? MaxSettle, out bool settled);
                return settled;
            }
        }

        /// <summary>Lets time pass on the main thread (timers fire), then settles.</summary>
        public static void Wait(TimeSpan time)
        {
            using (MainThread.Attach())
            {
                long end = MainThread.Now + (long)time.TotalMilliseconds;
                while (!Phone.HasQuit && MainThread.Now < end)
                {
                    if (MainThread.RunPending() > 0 || Pages.Update()) continue;
                    MainThread.Wait(end - MainThread.Now);
                }
                SettleCore(MaxSettle, out _);
            }
        }

        /// <summary>
        /// Runs one command line as typed at the text screen, settles, and returns what it printed: the lines printed
        /// meanwhile (OPEN ..., ERROR ...), an error line for a command that could not be done, then the screen.
        /// </summary>
        public static string Execute(string command)
        {
            using (MainThread.Attach())
                return ExecuteCore(command);
        }

        /// <summary>
        /// The program's main loop: prints the screen, then reads one command a line from input and prints the
        /// screen after each, until `quit`, Phone.Quit() or the end of input. While it waits for a line, the main
        /// thread keeps running (timers, replies) and a changed screen is printed again. echo writes each command
        /// read as "> command" (for piped input).
        /// </summary>
        public static void Run(TextReader input, TextWriter output, bool echo = false)
        {
            using (MainThread.Attach())
            {
                var lines = new BlockingCollection<string>();
                var reader = new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = input.ReadLine()) != null)
                        {
                            lines.Add(line);
                            MainThread.Wake();
                        }
                    }
                    catch (Exception) { }
                    lines.CompleteAdding();
                    MainThread.Wake();
                }) { IsBackground = true, Name = "text screen input" };

                var screen = SettleCore(MaxSettle, out _);
                Write(output, Compose(null, screen));
                reader.Start();
                bool dirty = false;
                while (!Phone.HasQuit)
                {
                    if (lines.TryTake(out string line))
                    {
                        if (string.IsNullOrWhiteSpace(line)) continue;
                        if (echo) output.WriteLine("> " + line.Trim());
                        var result = ExecuteCore(line);
                        if (result.Length > 0) Write(output, result);
                        dirty = false;
                        continue;
                    }
                    if (lines.IsCompleted)
                    {
                        Phone.Quit();
                        break;
                    }
                    if (MainThread.RunPending() > 0 || Pages.Update())
                    {
                        dirty = true;
                        continue;
                    }
                    if ((dirty || Phone.HasMessages) && MainThread.Now - MainThread.LastActivity >= (long)Quiet.TotalMilliseconds)
                    {
                        dirty = false;
                        var before = last?.Text;
                        screen = SettleCore(MaxSettle, out _);
                        if (screen.Text != before || Phone.HasMessages) Write(output, Compose(null, screen));
                        continue;
                    }
                    MainThread.Wait(dirty ? (long)Quiet.TotalMilliseconds : 250);
                }
                var remaining = Phone.TakeMessages();
                if (remaining.Count > 0) Write(output, string.Join(Environment.NewLine, remaining));
                output.Flush();
            }
        }

        static void Write(TextWriter output, string text)
        {
            output.WriteLine(text);
            output.WriteLine();
            output.Flush();
        }

        static string ExecuteCore(string command)
        {
            command = (command ?? "").Trim();
            int space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var arg = space < 0 ? "" : command.Substring(space + 1).Trim();
            if (Phone.HasQuit) return "the app has quit";
            switch (verb)
            {
                case "":
                    return Compose(null, SettleCore(MaxSettle, out _));
                case "quit":
                    Phone.Quit();
                    return string.Join(Environment.NewLine, Phone.TakeMessages());
                case "wait":
                    double seconds = 1;
                    if (arg.Length > 0 && !double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                        return "wait [seconds]";
                    Wait(TimeSpan.FromSeconds(seconds));
                    return Compose(null, last);
            }
            var screen = last ?? SettleCore(MaxSettle, out _);
            string error = null;
            MainThread.Post(() => error = Commands.Run(verb, arg, screen));
            MainThread.RunPending();
            var after = SettleCore(MaxSettle, out _);
            return Compose(error, Phone.HasQuit ? null : after);
        }

        static string Compose(string error, Screen screen)
        {
            var lines = Phone.TakeMessages();
            if (error != null) lines.Add("! " + error);
            if (screen != null) lines.AddRange(screen.Lines);
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>Runs the main thread until it settles: nothing queued, page appearances sent, no HTTP request in flight,
        /// no async void method making progress (unless an alert waits), and a quiet period; then builds the screen.</summary>
        static Screen SettleCore(TimeSpan max, out bool settled)
        {
            long deadline = MainThread.Now + (long)max.TotalMilliseconds;
            while (true)
            {
                if (Phone.HasQuit)
                {
                    settled = true;
                    return last ??= Screen.Build();
                }
                if (MainThread.RunPending() > 0) continue;
                if (Pages.Update())
                {
                    MainThread.Touch();
                    continue;
                }
                if (ThreadPool.PendingWorkItemCount > 0) MainThread.Touch();   // continuations on their way
                long now = MainThread.Now;
                long idle = now - MainThread.LastActivity;
                bool alert = Dialogs.Current != null;
                int asyncVoids = MainThread.AsyncVoidsRunning;
                if (asyncVoids < stuckAsyncVoids) stuckAsyncVoids = asyncVoids;
                bool waitingForAsync = !alert && asyncVoids > stuckAsyncVoids;
                if (waitingForAsync && now - MainThread.LastProgress >= (long)AsyncIdle.TotalMilliseconds)
                {
                    stuckAsyncVoids = asyncVoids;   // they wait for something that is not coming by itself
                    waitingForAsync = false;
                }
                bool busy = HttpWatch.InFlight > 0 || waitingForAsync;
                if (!busy && idle >= (long)Quiet.TotalMilliseconds)
                {
                    var screen = Screen.Build();
                    if (screen.FireAppearing() > 0)
                    {
                        MainThread.Touch();
                        continue;
                    }
                    settled = true;
                    return last = screen;
                }
                if (now >= deadline)
                {
                    var screen = Screen.Build();
                    var waiting = HttpWatch.Requests.ToList();
                    Phone.Print("BUSY after " + max.TotalSeconds + " s" + (waiting.Count > 0 ? ": " + string.Join(", ", waiting) : ""));
                    settled = false;
                    return last = screen;
                }
                long wait = busy ? 20 : (long)Quiet.TotalMilliseconds - idle;
                MainThread.Wait(Math.Max(1, Math.Min(wait, deadline - now)));
            }
        }
    }
}
