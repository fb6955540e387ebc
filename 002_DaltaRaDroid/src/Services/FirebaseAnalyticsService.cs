using System.Collections.Generic;
using System.Linq;
using DaltaRa.Manager;
using Xamarin.Forms;

namespace DaltaRa.Droid.Services
{
    /// <summary>
    /// Analytics: each call is written to the app's log.
    /// </summary>
    public class FirebaseAnalyticsService : IFirebaseAnalyticsService
    {
        private static void Log(string text)
        {
            DependencyService.Get<ISaveAndLoad>().LogText("Analytics " + text);
        }

        public void LogEvent(string eventId)
        {
            Log(eventId);
        }

        public void LogEvent(string eventId, string paramName, string value)
        {
            Log(eventId + " " + paramName + "=" + value);
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters)
        {
            Log(eventId + " " + string.Join(" ", parameters.Select(p => p.Key + "=" + p.Value)));
        }

        public void SetUserId(string userId)
        {
            Log("user " + userId);
        }

        public void SetAction(string name, string detalle)
        {
            Log("action " + name + " " + detalle);
        }

        public void SetView(string name, string detalle)
        {
            Log("view " + name + " " + detalle);
        }
    }
}
