/*
 * Creates a full-width Frame with corner radius 10 and zero margin and padding from a Widget.
 */
using DaltaRa.Structure;
using Xamarin.Forms;

namespace DaltaRa.GraphicStructure
{
    public class WidgetLinkStackLy : Frame
    {
        public WidgetLinkStackLy(Widget widget)
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            CornerRadius = 10;
            Margin = 0;
            Padding = 0;
        }
    }
}
