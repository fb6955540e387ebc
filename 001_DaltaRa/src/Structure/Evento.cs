using System;
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Evento
    {
        public int idEvento { get; set; }
        public int idContenido { get; set; }
        public bool todoDia { get; set; }
        public string titulo { get; set; }
        public string bajada { get; set; }
        public DateTime fechaHoraInicio { get; set; }
        public DateTime fechaHoraFin { get; set; }
        /// <summary>
        /// This is typed as a string, unlike the integer idContenido.
        /// </summary>
        public string idContenidoNavigation { get; set; }
    }
}
