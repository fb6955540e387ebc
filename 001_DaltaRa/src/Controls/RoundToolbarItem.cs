using Xamarin.Forms;

namespace DaltaRa.Controls
{
    /// <summary>
    /// A toolbar item that adds only a settable UseOriginalImage flag.
    /// </summary>
    public class RoundToolbarItem : ToolbarItem
    {
        public RoundToolbarItem()
        {
        }

        public bool UseOriginalImage { get; set; }
    }

}
