/*
 * Link attached to a content item by idContenido, with kind code idTipoLink, value, MIME type and
 * position orden; Preserve keeps its members through linking.
 */
using Xamarin.Forms.Internals;

namespace DaltaRa.Structure
{
    [Preserve(AllMembers = true)]
    public class Link
    {
        public int idLink { get; set; }
        public int idContenido { get; set; }
        public int idTipoLink { get; set; }
        public string valor { get; set; }
        public string mime { get; set; }
        public int idTipoLinkNavigation { get; set; }
        public string nombreLink { get; set; }
        public int orden { get; set; }
        public bool esExterno { get; set; }
    }
}
