/*
 * Cover page with an id and a name, made of widget zones that each hold widgets.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Portada
    {
        public int idportada { get; set; }
        public string nombre { get; set; }
        public List<WidgetZone> widgetZone { get; set; }
    }
}
