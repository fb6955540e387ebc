/*
 * Notification payload naming a funcionalidad and a link target.
 */
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Notificacion
    {
        public string funcionalidad { get; set; }
        public string link { get; set; }
    }
}
