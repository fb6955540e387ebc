/*
 * Defines a named box, nombreCaja, holding a list of BukDetalleItem entries, each with text,
 * value, icon and link strings.
 */
using Xamarin.Forms.Internals;

using System.Collections.Generic;

namespace DaltaRa.Structure
{
    /// <summary>
    /// Preserve(AllMembers = true) stops the Xamarin linker from removing members that are only
    /// reached through reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class BukItem
    {
        public string nombreCaja { get; set; }
        /// <summary>
        /// There is no initializer, so items stays null until it is assigned.
        /// </summary>
        public List<BukDetalleItem> items { get; set; } 
    }

    [Preserve(AllMembers = true)]
    public class BukDetalleItem
    {
        public string texto { get; set; }
        public string valor { get; set; }
        public string icono { get; set; }
        public string link { get; set; }
    }
}
