using System;
using Xamarin.Forms;

namespace DaltaRa.FormsVideoLibrary
{
    /// <summary>
    /// Where a video comes from: a URI, a file or an app resource. In XAML an absolute URI gives a
    /// UriVideoSource and any other text a ResourceVideoSource.
    /// </summary>
    [TypeConverter(typeof(VideoSourceConverter))]
    public abstract class VideoSource : Element
    {
        public static VideoSource FromUri(string uri)
        {
            return new UriVideoSource { Uri = uri };
        }

        public static VideoSource FromFile(string file)
        {
            return new FileVideoSource { File = file };
        }

        public static VideoSource FromResource(string path)
        {
            return new ResourceVideoSource { Path = path };
        }
    }

    public class VideoSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                throw new InvalidOperationException("Cannot convert an empty string into a VideoSource");
            return Uri.TryCreate(value, UriKind.Absolute, out Uri uri) && uri.Scheme != "file"
                ? VideoSource.FromUri(value)
                : VideoSource.FromResource(value);
        }
    }
}
