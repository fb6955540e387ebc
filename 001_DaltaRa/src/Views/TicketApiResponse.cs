/*
 * Wraps an API reply: ticket data, a validity flag and an error.
 */
namespace DaltaRa.Views
{
    public class TicketApiResponse
    {
        public TicketResponse data { get; set; }
        public bool isValid { get; set; }
        public DaltaRa.Structure.Error error { get; set; }
    }
}
