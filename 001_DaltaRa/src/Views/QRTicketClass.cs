/*
 * Plain data holder for a ticket: numeric id, rut text and fecha text.
 */
namespace DaltaRa.Views
{
    public class QRTicketClass
    {
        public int id { get; set; }
        public string rut { get; set; }
        public string fecha { get; set; }
    }
}
