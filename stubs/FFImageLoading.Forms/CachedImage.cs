// Stand-in for FFImageLoading's CachedImage (FFImageLoading.Forms): a plain Forms Image; nothing is cached.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image { }
}
