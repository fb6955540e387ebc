/*
 * Pairs a user id and attribute name with one attached file.
 */
namespace DaltaRa.Views
{
    public class EnvioAtributoClass
    {
        public string IdUsuario { get; set; }
        public string NombreAtributo { get; set; }
        public EnvioArchivoClass File { get; set; }
    }
}
