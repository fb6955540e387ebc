/*
 * Analytics contract for logging events with no parameter, one named parameter or a parameter
 * dictionary. It also sets the user id and records actions and views, where a view's detail
 * defaults to empty.
 */
using System.Collections.Generic;

namespace DaltaRa
{
    public interface IFirebaseAnalyticsService
    {

        void LogEvent(string eventId);

        void LogEvent(string eventId, string paramName, string value);

        void LogEvent(string eventId, IDictionary<string, string> parameters);

        void SetUserId(string userId);

        void SetAction(string name, string detalle);

        void SetView(string name, string detalle = "");

    }
}
