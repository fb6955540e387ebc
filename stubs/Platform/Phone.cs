// The phone platform stand-in: its start (what Forms.Init does on a phone), the application's start,
// quitting, and the lines it prints besides the screen (OPEN <uri>, ERROR ...).
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DaltaRa.Platform
{
    public static class Phone
    {
        static readonly object gate = new object();
        static readonly List<string> messages = new List<string>();
        static readonly List<Uri> opened = new List<Uri>();
        static volatile bool quit;

        /// <summary>
        /// Forms on the stand-in, as Forms.Init does on a phone: Device.PlatformServices ("Android", the main-thread
        /// queue and timers), Device.Info, the phone idiom, the system resources, the dialogs. The calling thread becomes
        /// the main thread. Calling it again starts afresh (queue, timers, alerts, quit), e.g. for each test.
        /// </summary>
        public static void Init()
        {
            MainThread.Reset();
            using (MainThread.Attach())
            {
                quit = false;
                lock (gate)
                {
                    messages.Clear();
                    opened.Clear();
                }
                Device.PlatformServices = new PhonePlatformServices();
                Device.Info = new PhoneDeviceInfo();
                Device.SetIdiom(TargetIdiom.Phone);
                Device.SetFlowDirection(FlowDirection.LeftToRight);
                Device.SetFlags(new List<string>());
                Ticker.SetDefault(new PhoneTicker());
                DependencyService.RegisterSingleton<ISystemResourcesProvider>(new PhoneSystemResources());
                // A fresh process: no MessagingCenter subscriber or push handler of an earlier app is left.
                typeof(MessagingCenter).GetMethod("ClearSubscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
                ((Plugin.FirebasePushNotification.FirebasePushNotificationManager)Plugin.FirebasePushNotification.CrossFirebasePushNotification.Current).Reset();
                Dialogs.Reset();
                Pages.Reset();
                HttpWatch.Start();
                TextScreen.Reset();
            }
        }

        /// <summary>
        /// Makes the application on the main thread (e.g. <c>() =&gt; new App()</c>), sends it OnStart as a phone does
        /// once it shows, and settles. Call Init first.
        /// </summary>
        public static T Start<T>(Func<T> createApplication) where T : Application
        {
            var app = Invoke(createApplication);
            Invoke(() => app.SendStart());
            return app;
        }

        /// <summary>Runs an action on the main thread (its awaits come back there), then settles.</summary>
        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        /// <summary>Runs a function on the main thread (its awaits come back there), then settles; returns its result.</summary>
        public static T Invoke<T>(Func<T> function)
        {
            using (MainThread.Attach())
            {
                T result = default;
                Exception error = null;
                MainThread.Post(() =>
                {
                    try { result = function(); }
                    catch (Exception e) { error = e; }
                });
                MainThread.RunPending();
                if (error != null) throw new InvalidOperationException("The main thread's action failed: " + error.Message, error);
                TextScreen.Settle();
                return result;
            }
        }

        /// <summary>Ends the main loop: the `quit` command, Application.Quit, and the head's ICloseApplication call this.</summary>
        public static void Quit()
        {
            quit = true;
            MainThread.Wake();
        }

        public static bool HasQuit => quit;

        /// <summary>The URIs the app opened (Device.OpenUri), in order.</summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (gate) return opened.ToArray(); }
        }

        /// <summary>A line to print before the next screen (from any thread).</summary>
        public static void Print(string line)
        {
            lock (gate) messages.Add(line);
            MainThread.Wake();
        }

        internal static void OpenUri(Uri uri)
        {
            lock (gate) opened.Add(uri);
            Print("OPEN " + uri);
        }

        internal static void ReportError(Exception e)
        {
            while (e is System.Reflection.TargetInvocationException && e.InnerException != null) e = e.InnerException;
            Console.Error.WriteLine(e);
            Print("ERROR " + e.GetType().Name + ": " + Screen.OneLine(e.Message));
        }

        internal static List<string> TakeMessages()
        {
            lock (gate)
            {
                var taken = new List<string>(messages);
                messages.Clear();
                return taken;
            }
        }

        internal static bool HasMessages
        {
            get { lock (gate) return messages.Count > 0; }
        }
    }
}
