using DaltaRa.StaticValues;
using DaltaRa.Structure;

namespace DaltaRa.Views
{
    /// <summary>
    /// A menu item or a portada link as MainPage routes it: internal items by funcionalidad,
    /// the others by link.
    /// </summary>
    public class ItemInterno
    {
        public string tipoItem { get; set; }
        public int funcionalidad { get; set; }
        public string link { get; set; }
        public string nombre { get; set; }

        public ItemInterno(ItemMenu item)
        {
            tipoItem = item.tipoItem;
            funcionalidad = item.funcionalidad;
            link = item.link;
            nombre = item.nombre;
        }

        public ItemInterno(Widget widget)
        {
            tipoItem = widget.tipoLink == TipoLink.LINK_INTERNO ? "Interno" : "Externo";
            funcionalidad = widget.funcionalidad;
            link = widget.urlLink;
            nombre = widget.titulo;
        }
    }
}
