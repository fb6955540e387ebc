/*
 * Linker-preserved data class with integer ids idContacto and idEmpresa and string fields nombre,
 * apellido, email and telefono.
 */
using Xamarin.Forms.Internals;


namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Contacto
    {
        public int idContacto { get; set; }
        public int idEmpresa { get; set; }
        public string nombre { get; set; }
        public string apellido { get; set; }
        public string email { get; set; }
        public string telefono { get; set; }
    }
}
