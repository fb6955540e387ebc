// The phone platform stand-in: the main thread's queue, its timers and the SynchronizationContext that
// brings `await` continuations back to it. Whoever pumps it (Run, Execute, Settle) is the main thread.
using System;
using System.Collections.Generic;
using System.Threading;

namespace DaltaRa.Platform
{
    public static class MainThread
    {
        sealed class Timer
        {
            public long Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        static readonly object gate = new object();
        static readonly Queue<Action> queue = new Queue<Action>();
        static readonly List<Timer> timers = new List<Timer>();
        static readonly AutoResetEvent wake = new AutoResetEvent(false);
        static int threadId = Environment.CurrentManagedThreadId;
        static int asyncVoids;
        static long lastActivity = Now;
        static long lastProgress = Now;

        /// <summary>The context installed on the main thread while it is pumped.</summary>
        public static SynchronizationContext Context { get; } = new MainContext();

        /// <summary>True on the thread that pumps the queue.</summary>
        public static bool IsMainThread => Environment.CurrentManagedThreadId == threadId;

        /// <summary>async void methods started on the main thread and not yet finished.</summary>
        public static int AsyncVoidsRunning => Volatile.Read(ref asyncVoids);

        internal static long Now => Environment.TickCount64;

        /// <summary>When anything last ran on the main thread or an HTTP request started or ended.</summary>
        internal static long LastActivity => Interlocked.Read(ref lastActivity);

        /// <summary>The same, less timers: what moves the app's async work along.</summary>
        internal static long LastProgress => Interlocked.Read(ref lastProgress);

        internal static void Touch()
        {
            long now = Now;
            Interlocked.Exchange(ref lastActivity, now);
            Interlocked.Exchange(ref lastProgress, now);
            wake.Set();
        }

        /// <summary>Queues an action for the main thread (BeginInvokeOnMainThread).</summary>
        public static void Post(Action action)
        {
            lock (gate) queue.Enqueue(action);
            wake.Set();
        }

        /// <summary>Device.StartTimer: the callback runs on the main thread each interval while it returns true.</summary>
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (interval < TimeSpan.Zero) interval = TimeSpan.Zero;
            lock (gate) timers.Add(new Timer { Due = Now + (long)interval.TotalMilliseconds, Interval = interval, Callback = callback });
            wake.Set();
        }

        internal static void Reset()
        {
            lock (gate)
            {
                queue.Clear();
                timers.Clear();
            }
            Interlocked.Exchange(ref asyncVoids, 0);
            Touch();
        }

        /// <summary>Makes the calling thread the main thread and installs the context on it until disposed.</summary>
        internal static IDisposable Attach()
        {
            var previous = SynchronizationContext.Current;
            threadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
            return new Detach(previous);
        }

        sealed class Detach : IDisposable
        {
            readonly SynchronizationContext previous;
            public Detach(SynchronizationContext previous) => this.previous = previous;
            public void Dispose()
            {
                if (previous != Context)
                    SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>Milliseconds until the next timer is due (0 if one is due), or null without timers.</summary>
        internal static long? NextTimerIn()
        {
            lock (gate)
            {
                if (timers.Count == 0) return null;
                long min = long.MaxValue;
                foreach (var t in timers) min = Math.Min(min, t.Due);
                return Math.Max(0, min - Now);
            }
        }

        internal static bool HasQueued
        {
            get { lock (gate) return queue.Count > 0; }
        }

        /// <summary>Runs the actions queued so far and the timers that are due; returns how many ran.</summary>
        internal static int RunPending()
        {
            int ran = 0, timersRan = 0;
            int count;
            lock (gate) count = queue.Count;
            for (int i = 0; i < count; i++)
            {
                Action action;
                lock (gate)
                {
                    if (queue.Count == 0) break;
                    action = queue.Dequeue();
                }
                Invoke(action);
                ran++;
            }

            List<Timer> due = null;
            long now = Now;
            lock (gate)
            {
                foreach (var t in timers)
                    if (t.Due <= now) (due ??= new List<Timer>()).Add(t);
                if (due != null) foreach (var t in due) timers.Remove(t);
            }
            if (due != null)
            {
                foreach (var t in due)
                {
                    bool again = false;
                    Invoke(() => again = t.Callback());
                    if (again)
                    {
                        t.Due = Now + Math.Max(1, (long)t.Interval.TotalMilliseconds);
                        lock (gate) timers.Add(t);
                    }
                    timersRan++;
                }
            }
            if (ran > 0) Touch();
            else if (timersRan > 0) Interlocked.Exchange(ref lastActivity, Now);
            return ran + timersRan;
        }

        static void Invoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Phone.ReportError(e);
            }
        }

        /// <summary>Sleeps until something is queued, a timer is due, an HTTP request starts or ends, or the time is up.</summary>
        internal static void Wait(long milliseconds)
        {
            var next = NextTimerIn();
            if (next.HasValue) milliseconds = Math.Min(milliseconds, next.Value);
            if (HasQueued || milliseconds <= 0) return;
            wake.WaitOne((int)Math.Min(int.MaxValue, milliseconds));
        }

        /// <summary>Wakes a waiting main loop (input arrived, a request ended).</summary>
        internal static void Wake() => wake.Set();

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    MainThread.Post(() =>
                    {
                        try { d(state); }
                        catch (Exception e) { error = e; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null) throw new InvalidOperationException("The main thread's action failed.", error);
                }
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref asyncVoids);

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref asyncVoids) < 0) Interlocked.Exchange(ref asyncVoids, 0);
                Touch();
            }
        }
    }
}
