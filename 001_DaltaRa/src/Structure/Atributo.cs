/*
 * Simple pair of nombre and valor strings with no behaviour of its own.
 */
namespace DaltaRa.Structure
{
    public class Atributo
    {
        public string nombre { get; set; }
        public string valor { get; set; }
    }
}
