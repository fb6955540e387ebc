// The phone platform stand-in: counts the HTTP requests in flight (HttpClient's "HttpHandlerDiagnosticListener"),
// so that the text screen waits for the app's requests before it prints.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Threading;

namespace DaltaRa.Platform
{
    static class HttpWatch
    {
        const string RequestEvent = "System.Net.Http.Request";
        const string ResponseEvent = "System.Net.Http.Response";

        static readonly ConcurrentDictionary<Guid, string> inFlight = new ConcurrentDictionary<Guid, string>();
        static readonly ConcurrentDictionary<Type, PropertyInfo[]> props = new ConcurrentDictionary<Type, PropertyInfo[]>();
        static int started;

        public static int InFlight => inFlight.Count;

        /// <summary>The requests in flight, as "METHOD uri".</summary>
        public static ICollection<string> Requests => inFlight.Values;

        public static void Start()
        {
            if (Interlocked.Exchange(ref started, 1) == 1) return;
            DiagnosticListener.AllListeners.Subscribe(new AllListeners());
            WarmUp();
        }

        /// <summary>
        /// A new HttpClient's first request reaches the diagnostics (and so this count) only after a hop through the
        /// thread pool, which costs tens of milliseconds while that code is not yet compiled. One request that never
        /// leaves the process (its connection is refused by the handler itself) compiles it now, before the app runs.
        /// </summary>
        static void WarmUp()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                var handler = new SocketsHttpHandler { ConnectCallback = (context, token) => throw new System.IO.IOException("warm-up") };
                using (var client = new HttpClient(handler))
                {
                    try { await client.GetAsync("http://127.0.0.1/"); }
                    catch (Exception) { }
                }
            }).Wait(5000);
        }

        sealed class AllListeners : IObserver<DiagnosticListener>
        {
            public void OnNext(DiagnosticListener listener)
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Events(), name => name == RequestEvent || name == ResponseEvent);
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }

        sealed class Events : IObserver<KeyValuePair<string, object>>
        {
            public void OnNext(KeyValuePair<string, object> e)
            {
                if (e.Value == null) return;
                var p = props.GetOrAdd(e.Value.GetType(), t => new[] { t.GetProperty("LoggingRequestId"), t.GetProperty("Request") });
                if (p[0] == null || !(p[0].GetValue(e.Value) is Guid id)) return;
                if (e.Key == RequestEvent)
                {
                    var request = p[1]?.GetValue(e.Value) as HttpRequestMessage;
                    inFlight[id] = request == null ? "request" : request.Method + " " + request.RequestUri;
                }
                else if (e.Key == ResponseEvent)
                {
                    inFlight.TryRemove(id, out _);
                }
                MainThread.Touch();
            }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
