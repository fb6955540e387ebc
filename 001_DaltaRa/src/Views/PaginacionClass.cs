/*
 * Paging values filled by JSON; [Preserve] keeps every property from linker removal.
 */
using Newtonsoft.Json;
using Xamarin.Forms.Internals;

namespace DaltaRa.Views
{
    [Preserve(AllMembers = true)]
    public class PaginacionClass
    {
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public int pageTotal { get; set; }
        public int pageNext { get; set; }
    }
}
