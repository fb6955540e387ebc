/*
 * A plain data holder for one calendar date with a colour, a title and the list of events on that
 * date.
 */
using DaltaRa.Structure;
using System;
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace DaltaRa.Views
{
	[Preserve(AllMembers = true)]
	public class RespuestaCalendarioClass
	{
		public DateTime fecha { get; set; }
		public string color { get; set; }
		public string titulo { get; set; }
		public List<Evento> eventos { get; set; }
	}
}
