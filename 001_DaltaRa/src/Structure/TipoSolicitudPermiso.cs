/*
 * Permission request kind with its id, name and linked form id.
 */
namespace DaltaRa.Structure
{
    public class TipoSolicitudPermiso
    {
        public int id { get; set; }
        public int idForm { get; set; }
        public string nombre { get; set; }
    }
}
