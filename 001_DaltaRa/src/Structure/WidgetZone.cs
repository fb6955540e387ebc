/*
 * Named zone of one widget type, holding its list of Widget items.
 */
using System.Collections.Generic;
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class WidgetZone
    {
        public string tipoWidget { get; set; }
        public string widgetZoneNombre { get; set; }
        public List<Widget> items { get; set; }
    }
}
