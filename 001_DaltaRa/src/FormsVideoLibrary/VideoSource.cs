using Xamarin.Forms;

namespace DaltaRa.FormsVideoLibrary
{
    /// <summary>
    /// Where a video comes from: a URI, a file or an app resource.
    /// </summary>
    public abstract class VideoSource : Element
    {
        public static VideoSource FromUri(string uri)
        {
            return new UriVideoSource { Uri = uri };
        }
    }
}
