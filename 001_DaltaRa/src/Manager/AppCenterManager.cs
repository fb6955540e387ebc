/*
 * Sends App Center Analytics events tagged with the logged-in user. Each method reads the user
 * saved by FileManager.GetInfoUsuario and adds its userId as the UserId property. When no user is
 * saved, or it cannot be read, the event goes out without UserId. setError always uses the event
 * name Error and carries its text as Data. The second setEvent overload adds the number as Id.
 */
using Microsoft.AppCenter.Analytics;
using DaltaRa.Views;
using System.Collections.Generic;

namespace DaltaRa.Manager
{
    public static class AppCenterManager
    {
		public static void setEvent(string evento)
		{
			RespuestaLoginClass usuario = FileManager.GetInfoUsuario();
			var properties = new Dictionary<string, string>();
			if (usuario != null)
			{
				properties.Add("UserId", usuario.loginUserInfo.userId);
			}
			// Send events with custom properties
			Analytics.TrackEvent(evento, properties);
		}

		public static void setError(string data)
		{
			RespuestaLoginClass usuario = FileManager.GetInfoUsuario();
			var properties = new Dictionary<string, string>();
			if (usuario != null)
			{
				properties.Add("UserId", usuario.loginUserInfo.userId);
			}
			properties.Add("Data", data);
			// Send events with custom properties
			Analytics.TrackEvent("Error", properties);
		}
		
		public static void setEvent(string evento, int id)
		{
			RespuestaLoginClass usuario = FileManager.GetInfoUsuario();
			var properties = new Dictionary<string, string>();
			if (usuario != null)
			{
				properties.Add("UserId", usuario.loginUserInfo.userId);
			}
			properties.Add("Id", id.ToString());
			// Send events with custom properties
			Analytics.TrackEvent(evento, properties);
		}

	}
}
