/*
 * Generic response envelope: an error, an untyped data payload and a validity flag.
 */
namespace DaltaRa.Structure
{
    public class RespuestaGenerica
    {
        public Error error { get; set; }
        public object data { get; set; }
        public bool isValid { get; set; }
    }
}
