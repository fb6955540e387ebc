/*
 * Company menu entry, linked to its parent through menuIdPadre and placed by ordenMenu; Preserve
 * keeps all its members from being stripped by the linker.
 */
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class ItemMenu
    {
        public int menuId { get; set; }
        public int idEmpresa { get; set; }
        public string tipoItem { get; set; }
        public string nombre { get; set; }
        public string link { get; set; }
        public int menuIdPadre { get; set; }
        public int ordenMenu { get; set; }
        public int funcionalidad { get; set; }
        public string app { get; set; }
    }
}
