/*
 * Lists the animation kinds: fade, horizontal and vertical flips, rotate, scale and shake.
 */
using Xamarin.Forms;

namespace DaltaRa.Behaviors
{
    public enum AnimationType { Fade, FlipHorizontal, FlipVertical, Rotate, Scale, Shake }
}
