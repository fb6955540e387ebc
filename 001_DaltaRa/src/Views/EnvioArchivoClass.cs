/*
 * Holds a file's content as a string, with its type and name.
 */
namespace DaltaRa.Views
{
    public class EnvioArchivoClass
    {
        public string ImageArray { get; set; }
        public string Type { get; set; }
        public string Nombre { get; set; }
    }
}
