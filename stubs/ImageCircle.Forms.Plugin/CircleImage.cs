// Stand-in for ImageCircle's CircleImage (ImageCircle.Forms.Plugin): a plain Forms Image; there is no circle to clip.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image { }
}
