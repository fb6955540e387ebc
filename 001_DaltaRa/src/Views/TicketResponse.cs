/*
 * Holds one ticket's data as plain settable properties with no logic, keeping date and time as
 * strings.
 */
namespace DaltaRa.Views
{
    public class TicketResponse
    {
        public int IdTicket { get; set; }
        public string Fecha { get; set; }
        public string Hora { get; set; }
        public string Nombre { get; set; }
        public string Rut { get; set; }
        public string Tipo { get; set; }
        public string FormaPago { get; set; }
        /// <summary>
        /// Nullable, so a ticket can carry no amount at all.
        /// </summary>
        public int? Valor { get; set; }
        public bool Anulado { get; set; }
        public int Count { get; set; }
        public string Estado { get; set; }
        /// <summary>
        /// Starts false until a caller sets it.
        /// </summary>
        public bool idValid { get; set; } = false;
        public string tipoMenu { get; set; }
    }

}
